/*
 * Wraps a reader delegate and keeps a list of linked consumers. To make a link, the consumer first
 * leaves any old provider and then joins this list. Each side watches the other's Disposing event.
 * Update reads once and hands that value to each linked consumer.
 */
using System;
using System.Collections.Generic;

namespace Framework
{
    public class DataProvider<T> : Provider
    {
        private DataReader<T> _reader;
        private List<DataConsumer<T>> _writers;

        public DataProvider(DataReader<T> reader)
        {
            _reader = reader;
            _writers = new List<DataConsumer<T>>();
        }

        public DataReader<T> Read { get { return _reader; } }

        public override bool Connected
        {
            get { return _writers.Count > 0; }
        }

        public override void Connect(Consumer consumer)
        {
            // A consumer of another type becomes null here and is left unconnected.
            DataConsumer<T> typedWriter = consumer as DataConsumer<T>;
            if (typedWriter != null) this.Connect(typedWriter);
        }

        private void Connect(DataConsumer<T> consumer)
        {
            // A consumer already in the list is ignored, so it is never added or written to twice.
            if (!_writers.Contains(consumer))
            {
                consumer.Connect(this);
                _writers.Add(consumer);
                consumer.Disposing += new EventHandler(typedWriter_Disposed);
            }
        }

        internal void Disconnect(DataConsumer<T> consumer)
        {
            consumer.Disposing -= new EventHandler(typedWriter_Disposed);
            _writers.Remove(consumer);
        }

        public override void Disconnect()
        {
            // The list is copied first because each writer.Disconnect calls back into
            // Disconnect(consumer), which removes entries from _writers mid-loop.
            foreach (DataConsumer<T> writer in _writers.ToArray())
            {
                writer.Disconnect();
            }
        }

        private void typedWriter_Disposed(object sender, EventArgs e)
        {
            _writers.Remove(sender as DataConsumer<T>);
        }

        public override void Update()
        {
            // There is one read per Update, and every consumer gets the same value; the read still
            // happens when no consumers are linked.
            T data = this.Read();
            foreach (DataConsumer<T> writer in _writers)
            {
                writer.Write(data);
            }
        }
    }
}
