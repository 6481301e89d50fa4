/*
 * Shows exceptions in message boxes, with an optional caption line first; for a CeException, its
 * result code is appended as a number in brackets. The overloads taking an owner window marshal
 * the box onto that window's thread. Invoke and InvokeCheck run an action synchronously on a
 * DispatcherObject's thread, and InvokeCheck skips the dispatcher when already there.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace RalneLio.CE.Server.UI.WPF
{
    public static class ExtensionMethod
    {
        public static void Show(this CeException source)
        {
            // A message X with a result code whose int value is 8 displays X[8].
            MessageBox.Show(source.Message + "[" + (int)source.result + "]");
        }

        public static void Show(this CeException source, string message)
        {
            MessageBox.Show(message + "\r\n" + source.Message + "[" + (int)source.result + "]");
        }

        public static void Show(this CeException source, string message, Window owner)
        {
            if (owner.CheckAccess())
                MessageBox.Show(owner, message + "\r\n" + source.Message + "[" + (int)source.result + "]");
            else
                owner.Invoke(new Action(() => MessageBox.Show(owner, message + "\r\n" + source.Message + '[' + (int)source.result + ']')));
        }

        public static void Show(this Exception source)
        {
            // Extension methods bind by static type, so a CeException held as Exception is
            // detected at run time to get its result code shown.
            if (source is CeException) { ((CeException)source).Show(); return; }

            MessageBox.Show(source.Message);
        }

        public static void Show(this Exception source, string message)
        {
            if (source is CeException) { ((CeException)source).Show(message); return; }

            MessageBox.Show(message + "\r\n" + source.Message);
        }

        public static void Show(this Exception source, string message, Window owner)
        {
            if (source is CeException) { ((CeException)source).Show(message, owner); return; }

            if (owner.CheckAccess())
                MessageBox.Show(owner, message + "\r\n" + source.Message);
            else
                owner.Invoke(new Action(() => MessageBox.Show(owner, message + "\r\n" + source.Message)));
        }

        public static void Invoke(this DispatcherObject sorce, Action action)
        {
            sorce.Dispatcher.Invoke(action);
        }

        public static void InvokeCheck(this DispatcherObject sorce, Action action)
        {
            if (sorce.CheckAccess())
                action.Invoke();
            else
                sorce.Invoke(action);
        }
    }
}
