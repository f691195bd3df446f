// Stand-in for the PI AF SDK: PI Data Archive servers, analyses and the analysis service, RPC metrics, and the
// enumeration namespace (OSIsoft.AF.PI, .Analysis, .Diagnostics, .Enumeration).
using System;
using System.Collections.Generic;
using System.Linq;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.PI
{
    public class PIServer : AFObject
    {
        internal PIServer(string name) { Name = name; }
    }

    public class PIServers : AFNamedCollection<PIServer>
    {
        public PIServers()
        {
            Items.AddRange(AFDataLoader.PIServers);
        }

        public PIServer DefaultPIServer => Items.FirstOrDefault();
    }
}

namespace OSIsoft.AF.Analysis
{
    public class AFAnalysis : AFObject
    {
        internal AFAnalysis(string name) { Name = name; }

        public AFCategories Categories { get; } = new AFCategories();
    }

    /// <summary>Keeps the calculations asked of it in a queue; nothing runs them.</summary>
    public class AFAnalysisService
    {
        public enum CalculationMode { FillDataGaps, DeleteExistingData }

        internal readonly List<(List<AFAnalysis> Analyses, AFTimeRange Range, CalculationMode Mode)> Queue = new List<(List<AFAnalysis>, AFTimeRange, CalculationMode)>();

        public object QueueCalculation(IEnumerable<AFAnalysis> analyses, AFTimeRange timeRange, CalculationMode mode)
        {
            lock (AFStore.Sync) Queue.Add((analyses.ToList(), timeRange, mode));
            return Guid.NewGuid();
        }
    }
}

namespace OSIsoft.AF.Diagnostics
{
    /// <summary>One remote-call metric; the project only declares arrays of them.</summary>
    public class AFRpcMetric { }
}

namespace OSIsoft.AF.Enumeration
{
    /// <summary>A value of an enumeration set; the project only names this namespace.</summary>
    public class AFEnumerationValue { }
}
