/*
 * Contract for loading data asynchronously, exposing the result and a completion event.
 */
using System;

namespace Allabex.MsgBox
{
    public interface IObjAsyncLoader
    {
        void StartQuery(params object[] args);
        Object Data { get;}
        event EventHandler QueryComplete;
    }
}
