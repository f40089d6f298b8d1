// Stand-in for the Facebook SDK.
using System;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public interface IResult { }
    public interface IShareResult : IResult { }
    public interface IPayResult : IResult { }
    public static class FB { }
}

namespace Facebook.Unity.Example
{
    internal abstract class MenuBase : UnityEngine.MonoBehaviour
    {
        protected abstract void GetGui();
    }
}

namespace Facebook.MiniJSON
{
    public static class Json { }
}
