/*
 * Declares a disposable type holding a name, a PISystem, a Stopwatch, an enable flag and two
 * AFRpcMetric arrays for server and client metrics; only the arrays can be assigned after
 * construction.
 */
using System;
using System.Diagnostics;
using OSIsoft.AF;
using OSIsoft.AF.Diagnostics;
using OSIsoft.AF.Time;

namespace Melrovio.DallaTra.Service
{
    public class AFProbe : IDisposable
    {
        private readonly string _name;
        private readonly PISystem _piSystem;
        private readonly Stopwatch _sw;
        private readonly bool _enable;
        private AFRpcMetric[] _startServer;
        private AFRpcMetric[] _startClient;

        /// <summary>
        /// Construtor da classe
        /// </summary>
        public AFProbe(string name, PISystem piSystem)
        {
        }

        public void Dispose()
        {
        }
    }
}
