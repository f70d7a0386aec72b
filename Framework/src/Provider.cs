/*
 * Abstract provider side; DataProvider implements Connect and Update for typed data.
 */
namespace Framework
{
    public abstract class Provider : Connector
    {
        public abstract void Connect(Consumer consumer);
        public abstract void Update();
    }
}
