/*
 * Enumerates five printer models; with no explicit values, members number zero through four in
 * declared order.
 */
using System.Security.Policy;

namespace PelriRio.core
{
    public enum PrinterType
    {
        T20, T10, KP100,P50,DPrinter
    }
}
