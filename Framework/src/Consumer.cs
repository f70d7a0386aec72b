/*
 * Base for the consumer side: Connect hands itself to the provider, which makes the link.
 */
namespace Framework
{
    public abstract class Consumer : Connector
    {
        public abstract void Synchronize();

        public void Connect(Provider provider)
        {
            provider.Connect(this);
        }
    }
}
