// Stand-in for the Java types of Mono.Android that the app uses.
using System;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Exception : System.Exception
    {
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action _handler;

        public Runnable(Action handler)
        {
            _handler = handler;
        }

        public void Run() => _handler();
    }
}
