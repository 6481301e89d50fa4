/*
 * Covers its area with a 30% gray mask and a spinner of eleven strokes, plus an optional message,
 * as a busy indicator. The visual tree is built lazily by Init the first time rotateTransform is
 * read, so nothing exists until the first Begin. Begin starts an endless one-second rotation and
 * shows the control. End stops the animation, hides the control and clears the message.
 * Begin(string) and End route their work through InvokeCheck, so worker threads can call them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using RalneLio.CE.Server;

namespace RalneLio.CE.Server.UI.WPF.Control
{
    public class LoadingControl : UserControl
    {
        DoubleAnimation angleAnimation;

        Lazy<RotateTransform> _rotateTransform;
        Label messageLabel;

        UIElement ParentElement;//父元素
        public LoadingControl()
        {
            // Starting hidden is also what lets the first Begin reach the line that builds the
            // visuals.
            this.Visibility = System.Windows.Visibility.Hidden;

            // Init runs once, on the first read of rotateTransform, and returns the transform the
            // rotation animation drives.
            this._rotateTransform = new Lazy<RotateTransform>(Init);
        }

        RotateTransform Init()
        {
            var grid = new Grid();

            //单色遮罩
            var label = new Label();
            label.Background = Brushes.Gray;
            // The translucent gray fill over the whole grid dims what lies behind the spinner.
            label.Opacity = 0.3;
            grid.Children.Add(label);

            var grid2 = new Grid();

            grid2.VerticalAlignment = VerticalAlignment.Center;
            grid2.HorizontalAlignment = HorizontalAlignment.Center;
            //变色菊花
            for (int i = 0; i < 11; i++)
            {
                Path path = new Path();
                // The first stroke runs from the centre out to radius 20, the others only from
                // radius 8 to 20.
                path.Data = (i == 0) ? Geometry.Parse("M 0,0 L 0,-20") : Geometry.Parse("M 0,-8 L 0,-20");
                path.Stroke = new SolidColorBrush(Colors.DodgerBlue);
                // Opacity falls from 1 at i = 0 to 0.9 at i = 1 and 0 at i = 10.
                path.Opacity = 1d - i / 10d;
                TransformGroup transformGroup = new TransformGroup(); //矩阵变换组合
                path.RenderTransform = transformGroup;
                RotateTransform rotateTransform = new RotateTransform(); //最后各自的旋转
                // Each stroke is turned 15 degrees less than the one before: i = 0 sits at 360
                // degrees and i = 10 at 210, so the strokes fan over 150 degrees with opacity
                // falling along the fan.
                rotateTransform.Angle = 360 - i * 15;
                transformGroup.Children.Add(rotateTransform);
                grid2.Children.Add(path);
            }
            grid.Children.Add(grid2);

            //使"花"旋转
            RotateTransform rotateTransform2 = new RotateTransform();

            grid2.RenderTransform = rotateTransform2;

            // One full turn per second, repeated until End removes the animation.
            angleAnimation = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1));

            angleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            this.Content = grid;

            ParentElement = this.Parent as UIElement;

            return rotateTransform2;
        }

        public void Begin()
        {
            if (!this.IsVisible)
            {
                this.InvokeCheck(() =>
                {
                    // SnapshotAndReplace replaces any rotation already running instead of stacking
                    // a second one.
                    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, angleAnimation, HandoffBehavior.SnapshotAndReplace);
                    this.Visibility = System.Windows.Visibility.Visible;
                });
            }
        }

        public void Begin(string message)
        {
            this.InvokeCheck(() =>
            {
                if (!this.IsVisible)
                {
                    rotateTransform.BeginAnimation(RotateTransform.AngleProperty, angleAnimation, HandoffBehavior.SnapshotAndReplace);
                    this.Visibility = System.Windows.Visibility.Visible;
                }

                // The label is created once and added to the Grid that Init set as Content; Init
                // has already run, because the control was hidden on the first call and so read
                // rotateTransform.
                if (messageLabel == null)
                {
                    messageLabel = new Label();
                    messageLabel.FontSize = 11;
                    messageLabel.Foreground = Brushes.DodgerBlue;

                    var effect = new System.Windows.Media.Effects.DropShadowEffect();
                    effect.BlurRadius = 20;
                    effect.Direction = -42;
                    effect.ShadowDepth = 1;
                    effect.Color = Colors.CadetBlue;

                    messageLabel.Effect = effect;

                    messageLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    messageLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    (this.Content as Grid).Children.Add(messageLabel);
                }

                messageLabel.Content = "\r\r\r\r\r" + message;//2012-07-23 居然转半圈以后才显示出花里，原来是窗口背景的原来，所以居然出这种问题
            });
        }

        public void End()
        {
            // Nothing is done if the overlay is already hidden. IsVisible is read on the control's
            // own thread, so End may be called from any thread.
            this.InvokeCheck(() => //2012-07-23 原因是EnforceCheckThread未开启!
            {
                if (this.IsVisible)
                    _End();
            });
        }


        private void _End()
        {
            this.Invoke(new Action(() =>
            {
                this.Visibility = System.Windows.Visibility.Hidden;
            }));

            // Passing null as the timeline removes the rotation animation.
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null, HandoffBehavior.SnapshotAndReplace);

            // The message is cleared so a later Begin() without text shows no stale message.
            if (messageLabel != null)
                messageLabel.Content = null;
        }

        RotateTransform rotateTransform
        {
            get
            {
                return _rotateTransform.Value;
            }
        }
    }
}
