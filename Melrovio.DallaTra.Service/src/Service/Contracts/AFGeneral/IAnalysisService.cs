/*
 * Contract with a single operation, BackFill, bounded by a start DateTime and an end DateTime;
 * implementations decide how that interval is processed.
 */
using System;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Portal.Model.Enums;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface IAnalysisService
    {
        void BackFill(DateTime startTime, DateTime endTime);
    }
}
