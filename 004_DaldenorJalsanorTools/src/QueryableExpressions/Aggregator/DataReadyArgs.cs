/*
 * Supplies two event-argument markers: NoReady is the only instance the private constructor
 * allows, compared by reference, and Ready is EventArgs.Empty.
 */
using System;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Aggregator
{
    public sealed class DataReadyArgs : EventArgs
    {
        private DataReadyArgs()
        {
            
        }

        public static EventArgs NoReady { get; } = new DataReadyArgs();
        public static EventArgs Ready => Empty;
    }
}
