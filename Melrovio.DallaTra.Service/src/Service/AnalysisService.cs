/*
 * Queues a recalculation of AF analyses over a time range. Both dates are validated and turned
 * into an AF time range. Every analysis in the AF database with category CRM is collected and
 * passed to the PI System analysis service in a mode that deletes existing output in that range
 * before recalculating. Progress is written only to the console.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Web;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Util.Extensions;
using OSIsoft.AF;
using OSIsoft.AF.Analysis;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using OSIsoft.AF.Data;

namespace Melrovio.DallaTra.Service.Service
{
    public class AnalysisService : BaseService, IAnalysisService
    {
        public void BackFill(DateTime startTime, DateTime endTime)
        {
            // An invalid start or end date stops the method before any AF work is done.
            if (!startTime.IsValid())
            {
                throw new ArgumentException(MessageException.InvalidDate("Início", startTime));
            }
            if (!endTime.IsValid())
            {
                throw new ArgumentException(MessageException.InvalidDate("Fim", endTime));
            }

            var afTimeStart = new AFTime(startTime);
            var afTimeEnd = new AFTime(endTime);

            var startTimeLocal = afTimeStart.LocalTime;
            var endTimeLocal = afTimeEnd.LocalTime;

            AFTimeRange timeRange = new AFTimeRange(startTimeLocal, endTimeLocal);

            var baseDatabase = GetDatabaseAF();
            var piSystem = GetPISystem();

            using (AFAnalysisSearch afAnalysisSearch = new AFAnalysisSearch(baseDatabase, "Find Analysis", "Category:'CRM'"))
            {
                // Search results stay cached for ten minutes, so the count and the following
                // FindObjects enumeration can reuse them.
                afAnalysisSearch.CacheTimeout = TimeSpan.FromMinutes(10);
                int totalCount = afAnalysisSearch.GetTotalCount();
                Console.WriteLine("AFDatabase: {0}", baseDatabase);
                Console.WriteLine("AFDatabaseID: {0}", baseDatabase.UniqueID);
                Console.WriteLine("Found {0} Analysis ", totalCount);
                List<AFAnalysis> analysesBackFilling = new List<AFAnalysis>();
                foreach (AFAnalysis afAnalysis in afAnalysisSearch.FindObjects(0, true, 0))
                {
                    analysesBackFilling.Add(afAnalysis);
                    Console.WriteLine("Nome {0}", afAnalysis.Name);
                }
                // All found analyses go into a single queue request covering the whole range.
                piSystem.AnalysisService.QueueCalculation(analysesBackFilling, timeRange, AFAnalysisService.CalculationMode.DeleteExistingData);
            }
        }
    }
}
