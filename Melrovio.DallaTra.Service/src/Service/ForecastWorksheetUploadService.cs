/*
 * Imports scheduled stops from an uploaded Excel workbook. ReadExcelFile checks the file name
 * against the "WorkbookName" setting and opens the sheet named by "SheetName" read-only. It then
 * walks the rows below the header, turning columns A to F into a ScheduledStop whose line, area
 * and motive ids come from the line, area and motive services. Each stop's tonnage comes from the
 * "Meta Forecast" and "Fator Divisao" attributes of the matching line element, and each create
 * runs through TryExecute, so a failing row is logged and skipped rather than aborting the import.
 * The return value tells the caller whether any row was dropped for a missing motive, reduction or
 * time.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.IO;
using System.Linq;
using System.Web;
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.CustomException;

using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Util.Extensions;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
    public class ForecastWorksheetUploadService : IForecastWorksheetUploadService
    {
        private readonly IAreaService _areaService;
        private readonly ILineService _lineService;
        private readonly IScheduledStopService _scheduledStopService;
        private readonly IMotiveService _motiveService;
        private readonly IElementService _elementService;

        public ForecastWorksheetUploadService(IAreaService areaService, 
            ILineService lineService, 
            IScheduledStopService scheduledStopService,
            IMotiveService motiveService,
            IElementService elementService)
        {
            _areaService = areaService;
            _lineService = lineService;
            _scheduledStopService = scheduledStopService;
            _motiveService = motiveService;
            _elementService = elementService;
        }

        /// <summary>
        /// Returns true when at least one dated row was skipped for lacking a motive, a nonzero
        /// reduction or a nonzero time. The file name must start with the configured workbook name,
        /// otherwise a PortalException is thrown before the stream is read.
        /// </summary>
        public bool ReadExcelFile(HttpPostedFile file)
        {
            var workbookName = AFConfig.Config.GetAppSetting("WorkbookName");
            if (!file.FileName.StartsWith(workbookName))
            {
                throw new PortalException(MessageException.WrongFileName(file.FileName, workbookName));
            }

            var sheetName = AFConfig.Config.GetAppSetting("SheetName");
            var statusEmptyTime = false;

            using (Stream stream = file.InputStream)
            {
                using (SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(stream, false))
                {
                    WorkbookPart workbookPart = spreadSheetDocument.WorkbookPart;
                    // The sheet is picked by exact name match against the "SheetName" setting.
                    Sheet sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().FirstOrDefault(s => s.Name == sheetName);

                    SheetData sheetData = ((WorksheetPart)workbookPart.GetPartById(sheet.Id.Value)).Worksheet.Elements<SheetData>().First();

                    // The line elements are fetched once and reused for every row's attribute
                    // lookup.
                    var lineElements = _elementService.GetElementsLines();
                    
                    // Skip(1) treats the first row as a header and never imports it.
                    foreach (var row in sheetData.Elements<Row>().Skip(1))
                    {
                        var scheduledStop = new Portal.Model.TableModel.ScheduledStop();

                        // A blank cell may be left out of the row, so each of the columns A to F
                        // takes the cell whose reference names it (or, without references, the cell
                        // at its position); a column with no cell reads as a cell without a value.
                        var listed = row.Elements<Cell>().ToList();
                        var cells = "ABCDEF".Select(column => listed.Where((c, n) => (c.CellReference?.Value.TrimEnd("0123456789".ToCharArray()) ?? ((char)('A' + n)).ToString()) == column.ToString()).FirstOrDefault() ?? new Cell()).ToList();

                        // A row with no value in column A is skipped. A value that reads as blank
                        // text instead ends the whole import at the break below.
                        if (cells[0].CellValue == null)
                            continue;

                        string date = GetCellValue(cells[0], workbookPart);

                        if(string.IsNullOrWhiteSpace(date))
                        {
                            break;
                        }
                    
                        // A column A value for which ParseLong gives 0 skips the row without
                        // setting the empty-time flag.
                        if(date.ParseLong() == 0)
                        {
                            continue;
                        }
                        
                        // Coalesce supplies "0" as the motive's fallback, and the check below
                        // treats "0" as no motive, so a motive literally named "0" is rejected as
                        // well.
                        var motiveName = GetCellValue(cells[3], workbookPart).Coalesce("0");
                        var reductionLTH = GetCellValue(cells[4], workbookPart).ParseDouble();
                        var time = GetCellValue(cells[5], workbookPart).ParseInt();

                        // Any one of the three missing values is enough to drop the row and mark
                        // the result true.
                        if (motiveName == "0" || reductionLTH == 0 || time == 0)
                        {
                            statusEmptyTime = true;
                            continue;
                        }

                        // Column A holds an Excel serial day number, converted with FromOADate;
                        // any fraction becomes the time of day.
                        scheduledStop.Date = DateTime.FromOADate(date.ParseDouble());

                        scheduledStop.Week = $"Semana {scheduledStop.Date.GetWeekNumber()}";
                        // Lookups chain by column: line by name from C, area from B within that
                        // line, and motive from D within that area, created if absent. A line that
                        // is not found leaves LineId null, so the area lookup receives Guid.Empty.
                        scheduledStop.LineId = _lineService.GetByName(GetCellValue(cells[2], workbookPart))?.ID;
                        scheduledStop.AreaId = _areaService.GetByNameAndLineId(GetCellValue(cells[1], workbookPart), scheduledStop.LineId.GetValueOrDefault())?.ID;
                        scheduledStop.MotiveId = _motiveService.GetOrCreateByName(motiveName, scheduledStop.AreaId.GetValueOrDefault())?.ID;
                        scheduledStop.ReductionLTH = reductionLTH;
                        scheduledStop.Time = time;

                        
                        // A row whose line, line element or attribute is not found fails like a failed
                        // create: it is logged as a warning and the import goes on with the next row.
                        TryExecute(() =>
                        {
                            // The element is the first one whose Path contains the line name as a
                            // substring. Its "Meta Forecast" attribute value is parsed with
                            // double.Parse, and a missing element or attribute throws into
                            // TryExecute.
                            var metaForecast = double.Parse(lineElements.Where(x => x.Path.Contains(_lineService.GetByName(GetCellValue(cells[2], workbookPart))?.Name)).Select(x => x.Attributes).FirstOrDefault().Find(x => x.Name.Equals("Meta Forecast")).Value.ToString());
                            var fatorDivision = double.Parse(lineElements.Where(x => x.Path.Contains(_lineService.GetByName(GetCellValue(cells[2], workbookPart))?.Name)).Select(x => x.Attributes).FirstOrDefault().Find(x => x.Name.Equals("Fator Divisao")).Value.ToString());

                            // For example, a reduction of 2, a Meta Forecast of 500 and a Fator
                            // Divisao of 100 give a TonneLTH of 2 × 500 / 100 = 10.
                            scheduledStop.TonneLTH = (reductionLTH * metaForecast) / fatorDivision;

                            // Create is reached only when both attributes were found and parsed,
                            // so a row that fails a lookup is never saved.
                            _scheduledStopService.Create(scheduledStop);
                        });
                    }
                }
            }
            
            return statusEmptyTime;
        }

        /// <summary>
        /// Resolves shared string cells through the workbook's shared string table; other cells
        /// return their raw text, and a cell without a value returns null.
        /// </summary>
        private string GetCellValue(Cell cell, WorkbookPart workbookPart)
        {
            string value = cell.CellValue?.InnerText;
            if (value != null && cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                var stringTable = workbookPart.SharedStringTablePart.SharedStringTable;
                // For shared strings the cell value is an index into the shared string table.
                // ElementAt walks the table from its start on each call.
                var cItem = stringTable.Elements<SharedStringItem>().ElementAt(int.Parse(value));
                // The item's single Text element is preferred. Items without one, such as rich
                // text split into runs, fall back to InnerText, which joins the runs' text.
                if (cItem.Text != null)
                {
                    value = cItem.Text.Text;
                }
                else if (cItem.InnerText != null)
                {
                    value = cItem.InnerText;
                }
                else if (cItem.InnerXml != null)
                {
                    value = cItem.InnerXml;
                }
            }

            return value;
        }

        private delegate void CodeBlock();

        /// <summary>
        /// Catches every exception from the block and logs it at WARNING with its message, so
        /// nothing propagates to ReadExcelFile's loop.
        /// </summary>
        private void TryExecute(CodeBlock block)
        {
            try
            {
                block();
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, ex.Message, ex);
            }
        }
    }
}
