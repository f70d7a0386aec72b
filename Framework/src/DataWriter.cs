/*
 * Signature of the sink that receives each value pushed or pulled from a provider.
 */
namespace Framework
{
    public delegate void DataWriter<T>(T data);
}
