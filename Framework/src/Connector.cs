using System;

namespace Framework
{
    /// <summary>
    /// One end of a provider-consumer link. Dispose tells the other ends, through Disposing, to
    /// drop their link to this one.
    /// </summary>
    public abstract class Connector : IDisposable
    {
        public event EventHandler Disposing;

        public abstract bool Connected { get; }

        public abstract void Disconnect();

        public void Dispose()
        {
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
        }
    }
}
