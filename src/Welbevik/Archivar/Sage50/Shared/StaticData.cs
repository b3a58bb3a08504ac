/*
 * Holds a German waiting notice for the UI, and a copy followed by two line breaks.
 */
using System;

namespace Welbevik.Archivar.Sage50.Shared
{
    public static class StaticData
    {
        public static readonly string UIWaitingText = "Dies kann bis zu einigen Minuten dauern..";
        public static readonly string UIWaitingTextAsPrefix = UIWaitingText + Environment.NewLine + Environment.NewLine;
    }
}
