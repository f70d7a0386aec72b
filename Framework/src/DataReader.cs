/*
 * Signature of the pull source that DataProvider calls in Update and Synchronize.
 */
namespace Framework
{
    public delegate T DataReader<T>();
}
