using System;

namespace BrataNo.Core.Common.CommonTypes.Generic
{
    /// <summary>
    /// Event data that carry one value.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
