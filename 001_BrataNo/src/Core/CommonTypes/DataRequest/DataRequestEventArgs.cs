/*
 * Carries a request object of any type to event handlers, along with an InvalidateUpgradeResponse
 * flag that starts false and that handlers may set.
 */
using System;

namespace BrataNo.Core.CommonTypes.DataRequest
{
    public class DataRequestEventArgs<T> : EventArgs
    {
        private T m_jsonRequest;

        // constructor with one argument
        public DataRequestEventArgs(T jsonRequest)
        {
            this.m_jsonRequest = jsonRequest;
        }
        
        public T RequestData { get { return this.m_jsonRequest; } }

        public bool InvalidateUpgradeResponse { get; set; }
    }
}
