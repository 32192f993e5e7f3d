/*
 * Abstracts static calls on a Java class, with or without a typed return.
 */
namespace Facebook.Unity.Mobile.Android
{
    using Facebook.Unity;

    internal interface IAndroidJavaClass
    {
        T CallStatic<T>(string methodName);

        void CallStatic(string methodName, params object[] args);
    }
}
