/*
 * Holds at most one DataProvider<T> and passes its values to the writer delegate. Links are made
 * through the provider, which records the consumer and then calls the internal Connect here.
 * Disconnect undoes both sides of the link.
 */
using System;

namespace Framework
{
    public class DataConsumer<T> : Consumer
    {
        private DataWriter<T> _writer;
        private DataProvider<T> _provider;

        public DataConsumer(DataWriter<T> writer)
        {
            _writer = writer;
        }

        public DataWriter<T> Write { get { return _writer; } }

        public override bool Connected
        {
            get { return _provider != null; }
        }

        /// <summary>
        /// Pulls a value on demand; only valid while Connected, because _provider is null
        /// otherwise.
        /// </summary>
        public override void Synchronize()
        {
            Write(_provider.Read());
        }

        internal void Connect(DataProvider<T> reader)
        {
            // Drops any earlier provider first, so only one link exists at a time.
            this.Disconnect();
            _provider = reader;
            _provider.Disposing += new EventHandler(_reader_Disposed);
        }

        public override void Disconnect()
        {
            if (this.Connected)
            {
                _provider.Disconnect(this);
                _provider.Disposing -= new EventHandler(_reader_Disposed);
                _provider = null;
            }
        }

        private void _reader_Disposed(object sender, EventArgs e)
        {
            _provider = null;
        }
    }
}
