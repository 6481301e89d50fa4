/*
 * Shape of an eating_batch_valid message, deserialized from JSON by NodeReceiver and printed
 * through PrintTaskEatingBatch.
 */
using System;
using System.Collections.Generic;
namespace RalneLio.CE.Server.Internet.Node.Define
{
    public class eating_batch_valid
    {
        public long id;
        public long? checkerId;
        public string checker;
        public DateTime? checkTime;
        public DateTime created;
        public List<dishing> dishes;
        public eating eating;
    }
}
