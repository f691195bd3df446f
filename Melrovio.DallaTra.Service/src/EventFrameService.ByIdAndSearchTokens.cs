/*
 * Reads AF event frames by ID, prepares their attributes for display, builds search token lists
 * for time-overlapped event frame queries, and writes a few changes back to AF. The ID lookups
 * build a single ID filter token and run an AFEventFrameSearch with ThrowOnError set. The results
 * are converted to EventFrameAF models through GetEventFramesAFFromAFEventFrames. Category names,
 * attribute order lists, the template name and the deleted-flag attribute all come from
 * AFConfig.Config or FileConfig.ConfigFile app settings. Several helpers modify AF objects
 * directly: the detail type value, start and end times, captured values followed by a database
 * check-in, and the name resolved from the template.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Enum;
using Melrovio.DallaTra.Factory;
using Melrovio.DallaTra.Log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;
using FileConfig = Melrovio.DallaTra.Configuration.FileConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        /// <summary>
        /// Fetches every event frame whose ID is in listIds using one AnyIn token. The raw
        /// AFEventFrame list goes back through the out parameter, and the converted models are
        /// returned. IDs with no matching frame are simply absent, and with ThrowOnError a failing
        /// search raises an exception instead of returning partial results.
        /// </summary>
        public List<EventFrameAF> GetEventFrameAFsByID(List<Guid> listIds, out List<AFEventFrame> aFEventFrames)
        {

            // AF ID tokens take string values, so each Guid is passed in its string form.
            var ids = listIds.Select(x => x.ToString()).ToArray();

            IList<AFSearchToken> list = new List<AFSearchToken>
            {
                 new AFSearchToken(AFSearchFilter.ID, AFSearchOperator.AnyIn,ids)
            };

            AFEventFrameSearch search = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames by Ids", list)
            {
                ThrowOnError = true
            };

            // ToList enumerates the whole result starting at index 0; the out list keeps the order
            // of the search.
            aFEventFrames = search.FindEventFrames(0, false, 0).ToList();
            // Only the returned models are sorted by StartTime descending, so they may not line up
            // by index with the out list.
            return GetEventFramesAFFromAFEventFrames(aFEventFrames, true, null).OrderByDescending(x => x.StartTime).ToList();
        }

        /// <summary>
        /// Runs the same ID search as GetEventFrameAFsByID, but returns the AF objects themselves,
        /// sorted newest start first, without converting them.
        /// </summary>
        public List<AFEventFrame> GetAFEventFramesByID(List<Guid> listIds)
        {

            var ids = listIds.Select(x => x.ToString()).ToArray();

            IList<AFSearchToken> list = new List<AFSearchToken>
            {
                 new AFSearchToken(AFSearchFilter.ID, AFSearchOperator.AnyIn,ids)
            };

            AFEventFrameSearch search = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames by Ids", list)
            {
                ThrowOnError = true
            };

            return search.FindEventFrames(0, false, 0).OrderByDescending(x => x.StartTime).ToList();

        }

        /// <summary>
        /// Loads one event frame for an action screen and fills in its detail type if it is
        /// missing. It then chooses which attribute category to show and in what order. Throws
        /// ItemNotFoundException when no frame has request.ID.
        /// </summary>
        public EventFrameAF GetEventFrameAFByIDForAction(Request request)
        {

            IList<AFSearchToken> list = new List<AFSearchToken>
            {
                 new AFSearchToken(AFSearchFilter.ID, AFSearchOperator.Equal, request.ID.ToString())
            };

            AFEventFrameSearch search = new AFEventFrameSearch(GetDatabaseAF(), "Find EventFrames by Ids", list)
            {
                ThrowOnError = true
            };
            var eventFrameSource = search.FindEventFrames(0, false, 0);

            if (!eventFrameSource.Any())
            {
                throw new ItemNotFoundException(MessageException.NotFound(request.ID, "Evento", "database", GetDatabaseAF()));
            }

            EventFrameAF eventFrame = GetEventFramesAFFromAFEventFrames(eventFrameSource.ToList(), true, null).FirstOrDefault();
            string categoryAttributeFilter = "";
            string attributeTypeDetail = AFConfig.Config.GetAppSetting("AttributeTypeDetail");
            string typeDetail = "";
            // The attribute is matched by trimmed name, so surrounding spaces in the setting or in
            // the attribute name do not prevent a match.
            AttributeAF detalhamento = eventFrame.Attributes.Where(x=>x.Name.Trim()==attributeTypeDetail.Trim()).FirstOrDefault();
            // For initial-point frames the detail attribute is never read, so typeDetail stays
            // empty and is not backfilled.
            if (eventFrame.StatusEvent != Enums.EnumStatusEvent.PontoInicial)
            {

                typeDetail = detalhamento.Value.ToString();
            }

            // An empty or "0" detail type counts as unset. For non-initial frames it is derived
            // from the discipline named in the discipline attribute, and the result is then stored
            // in AF.
            if (typeDetail == "" || typeDetail == "0")
            {
                if (eventFrame.StatusEvent != Enums.EnumStatusEvent.PontoInicial)
                {
                    var disciplineName = eventFrame.Attributes.Where(x => x.Name.Trim() == AFConfig.Config.GetAppSetting("AttributeNameDiscipline").Trim()).FirstOrDefault().Value;

                    Discipline discipline = new DisciplineService().GetByName(disciplineName.ToString());

                    if (discipline != null)
                    {
                        // If the discipline is not found, typeDetail stays "" or "0", and that value is
                        // still written back below.
                        typeDetail = discipline.TypeDetail;
                    }

                    // The value is written on a freshly fetched AFEventFrame, found through the
                    // detail attribute's name, and not on the model.
                    AFEventFrame afEventFrame = GetAFEventFrameById(eventFrame.ID);

                    var detailAttribute = _attributeService.GetAttributeByEventFrame(afEventFrame, detalhamento.Name);

                    _attributeService.SetAttributeValue(detailAttribute, typeDetail);
                }
            }
            string maintenanceDisciplinesList = AFConfig.Config.GetAppSetting("MaintenanceDisciplinesList");
            string operationDisciplinesList = AFConfig.Config.GetAppSetting("OperationProcessDisciplinesList");
            string orderAttributes = "";
            var operationAttrCategory = AFConfig.Config.GetAppSetting("CategoryAtributeOperationProcess");
            var maintenanceAttrCategory = AFConfig.Config.GetAppSetting("CategoryAtributeAvailableMaintenance");
            string orderAttributeDetailOperationProcess = AFConfig.Config.GetAppSetting("OrderAttributeDetailOperationProcess");
            string orderAttributeDetailMaintenance = AFConfig.Config.GetAppSetting("OrderAttributeDetailMaintenance");


            // The detail type is compared, case-insensitively, to each item of the configured
            // comma list. A match selects maintenance or operation ordering.
            if (eventFrame.StatusEvent != Enums.EnumStatusEvent.PontoInicial && maintenanceDisciplinesList.ToLower().Split(',').Contains(typeDetail.ToLower()))
            {
                // Example: with MaintenanceDisciplinesList "Mech,Elec" and typeDetail "ELEC", the
                // lowered split is ["mech","elec"], "elec" matches, and maintenance order and
                // category apply. Items are not trimmed, so "Mech, Elec" gives " elec", which does
                // not match. A type that appears in both lists gets maintenance, because this
                // branch is checked first.
                orderAttributes = orderAttributeDetailMaintenance;
                categoryAttributeFilter = maintenanceAttrCategory;
            }
            else if (eventFrame.StatusEvent != Enums.EnumStatusEvent.PontoInicial && operationDisciplinesList.ToLower().Split(',').Contains(typeDetail.ToLower()))
            {
                orderAttributes = orderAttributeDetailOperationProcess;
                categoryAttributeFilter = operationAttrCategory;
            }
            else if (eventFrame.StatusEvent == Enums.EnumStatusEvent.PontoInicial)
            {
                orderAttributes = AFConfig.Config.GetAppSetting("OrderAttributePointInitial");
                categoryAttributeFilter = AFConfig.Config.GetAppSetting("CategoryAtributeAvailablePoint");
            }
            else
            {
                // In this fallback orderAttributes stays "", so orderList below becomes a single
                // empty entry.
                categoryAttributeFilter = AFConfig.Config.GetAppSetting("CategoryAtributeAvailableDetailing");
            }

            var orderListOperation = orderAttributeDetailOperationProcess.Split(',').ToList();
            var orderListMaintenance = orderAttributeDetailMaintenance.Split(',').ToList();


            // The operation and maintenance groups are always filled, whichever branch ran.
            // CategoriesString is matched by substring, so a category whose name contains the
            // configured one also matches.
            eventFrame.OperationAttributes = eventFrame.Attributes.Where(x => x.CategoriesString.Contains(operationAttrCategory)).ToList();
            eventFrame.OperationAttributes = _attributeService.OrderByNameList(eventFrame.OperationAttributes, orderListOperation);

            eventFrame.MaintenanceAttributes = eventFrame.Attributes.Where(x => x.CategoriesString.Contains(maintenanceAttrCategory)).ToList();
            eventFrame.MaintenanceAttributes = _attributeService.OrderByNameList(eventFrame.MaintenanceAttributes, orderListMaintenance);


            // This must come after the group filters, because the next steps replace
            // eventFrame.Attributes with this narrowed, ordered list.
            List<AttributeAF> attributes = eventFrame.Attributes.Where(x => x.CategoriesString.Contains(categoryAttributeFilter)).ToList();

            var orderList = orderAttributes.Split(',').ToList();

            eventFrame.Attributes = _attributeService.OrderByNameList(attributes, orderList);
            // Annotations are read from the first raw AF event frame of the search.
            eventFrame.Annotations = eventFrameSource.FirstOrDefault().GetAnnotations();
            return eventFrame;

        }

        /// <summary>
        /// Narrows the given model's Attributes to the initial-point category and orders them by
        /// the configured list. The model is changed in place, and the same list is returned.
        /// </summary>
        public List<AttributeAF> GetAttributesPointInitial(EventFrameAF eventFrame)
        {

            string orderAttributes = AFConfig.Config.GetAppSetting("OrderAttributePointInitial");
            string categoryAttributeFilter = AFConfig.Config.GetAppSetting("CategoryAtributeAvailablePoint");
            eventFrame.Attributes = eventFrame.Attributes.Where(x => x.CategoriesString.Contains(categoryAttributeFilter)).ToList();

            var orderList = orderAttributes.Split(',').ToList();

            eventFrame.Attributes = _attributeService.OrderByNameList(eventFrame.Attributes, orderList);
            return eventFrame.Attributes;
        }

        /// <summary>
        /// Builds default search parameters covering the last seven days up to now in local time.
        /// The filterable attributes are deduplicated with Distinct, using AttributeAF's own
        /// equality, and ordered by OrderAttributeFilter.
        /// </summary>
        public SearchEvent GetParametersForSearchEvents()
        {
            var search = new SearchEvent();
            IEnumerable<AttributeAF> attributesAvailableToFilter = _attributeService.GetAttributesAvailableToFilter().Distinct();
            search.StartTime = DateTime.Now.AddDays(-7);
            search.EndTime = DateTime.Now;
            List<string> orderList = AFConfig.Config.GetAppSetting("OrderAttributeFilter").Split(',').ToList();

            search.AttributeList = _attributeService.OrderByNameList(attributesAvailableToFilter.ToList(), orderList);

            return search;

        }
 
        /// <summary>
        /// Does nothing when the frame is not locked; after unlocking, Refresh reloads the object
        /// from the server.
        /// </summary>
        private void UnlockEventFrame(AFEventFrame afEventFrame)
        {
            if (afEventFrame.IsLocked)
            {
                afEventFrame.Unlock();
                afEventFrame.Refresh();
            }
        }

        /// <summary>
        /// Writes the model's times to AF only where they differ, so unchanged times are not set
        /// again. A null EndTime leaves the AF end time as it is; it is never cleared.
        /// </summary>
        private void SetStartTimeAndEndTime(AFEventFrame afEventFrame, EventFrameAF evnt)
        {
            AFTime startTime = new AFTime(evnt.StartTime);
            AFTime finishTime = new AFTime(evnt.EndTime);

            if (!afEventFrame.StartTime.Equals(startTime))
            {
                afEventFrame.SetStartTime(evnt.StartTime);
            }

            if (evnt.EndTime.HasValue)
            {
                if (!afEventFrame.EndTime.Equals(finishTime))
                {
                    afEventFrame.SetEndTime(evnt.EndTime);
                }
            }
        }

        /// <summary>
        /// Collects tokens for the overlapped time window, the not-deleted flag (compared to the
        /// string "False"), the template, and one equality per attribute that has a value. The
        /// window tokens are taken from a temporary AFEventFrameSearch. search.TemplateName is
        /// overwritten from configuration, so any template set by the caller is replaced.
        /// </summary>
        private IList<AFSearchToken> GetListAFSearchToken(SearchEvent search)
        {
            var list = new List<AFSearchToken>();

            AFTime startTimeSearch = new AFTime(search.StartTime);
            AFTime endTimeSearch = new AFTime(search.EndTime);
            string deleteAttribute = AFConfig.Config.GetAppSetting("AttributeDelete");

            string templateName = AFConfig.Config.GetAppSetting("NameTemplate");
            search.TemplateName = templateName;

            //Search Default
            list.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped",
               AFSearchMode.Overlapped, startTimeSearch, endTimeSearch).Tokens);

            // Campo que indica se o evento foi deleteado
            list.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, bool.FalseString, $"|{deleteAttribute}"));

            //Caso exista o Template
            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                list.Add(new AFSearchToken(AFSearchFilter.Template, search.TemplateName));
            }

            // A lifted comparison on a null Count yields false, so a null list and an empty list
            // both add no attribute tokens.
            if (search.AttributeList?.Count >= 1)
            {
                foreach (var attribute in search.AttributeList)
                {
                    if (attribute?.Value != null)
                    {
                        // "ID Equipamento" is passed by its bare name and its value is not
                        // escaped. Other attributes get a "|" path prefix, and their backslashes
                        // are doubled, so a\b becomes a\\b.
                        if (attribute.Name.Equals("ID Equipamento"))
                        {
                            list.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, string.Format("{0}", attribute.Value), attribute.Name));
                        }
                        else
                        {
                            list.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, attribute.Value.ToString().Replace("\\", "\\\\"), $"|{attribute.Name}"));
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the same kind of filter with the newer token types. The template name is again
        /// overwritten from configuration, and values are not escaped. The deleted-flag token is
        /// added last.
        /// </summary>
        private List<AFSearchTokenBase> GetListAFSearchTokenBase(SearchEvent search)
        {
            var list = new List<AFSearchTokenBase>();

            AFTime startTimeSearch = new AFTime(search.StartTime);
            AFTime endTimeSearch = new AFTime(search.EndTime);
            string deleteAttribute = AFConfig.Config.GetAppSetting("AttributeDelete");

            string templateName = AFConfig.Config.GetAppSetting("NameTemplate");
            search.TemplateName = templateName;

            // Only the Hours part of the base UTC offset is added. For example, with an offset of
            // -3h, a 10:00 start becomes 07:00; with +5:30, only 5 hours are added. EndTime.Value
            // throws InvalidOperationException when EndTime is null.
            TimeSpan offset = TimeZoneInfo.Local.BaseUtcOffset;

            //Search Default
            list.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped",
               AFSearchMode.Overlapped, search.StartTime.AddHours(offset.Hours), search.EndTime.Value.AddHours(offset.Hours)).TokenCollection.ToList());

            //Caso exista o Template
            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                list.Add(new AFSearchFilterToken(AFSearchFilter.Template, search.TemplateName, AFSearchOperator.Equal));
            }
            if (search.AttributeList?.Count >= 1)
            {
                foreach (var attribute in search.AttributeList)
                {
                    if (attribute?.Value != null)
                    {
                        list.Add(new AFSearchValueToken($"|{attribute.Name}", $"{attribute.Value}", AFSearchOperator.Equal, AFSearchValueType.String, null));
                    }
                }
            }
            // Campo que indica se o evento foi deleteado
            list.Add(new AFSearchValueToken($"|{deleteAttribute}", bool.FalseString, AFSearchOperator.Equal, AFSearchValueType.String, null));
            return list;
        }

        /// <summary>
        /// Maintenance variant of GetListAFSearchToken. It adds an AnyIn token on the discipline
        /// attribute, using the comma-split MaintenanceDisciplinesList, and it keeps the template
        /// name set by the caller.
        /// </summary>
        private IList<AFSearchToken> GetListAFSearchTokenMaintenance(SearchEvent search)
        {
            var list = new List<AFSearchToken>();

            AFTime startTimeSearch = new AFTime(search.StartTime);
            AFTime endTimeSearch = new AFTime(search.EndTime);
            string deleteAttribute = AFConfig.Config.GetAppSetting("AttributeDelete");
            string[] disciplinesMaintenanceSearch = AFConfig.Config.GetAppSetting("MaintenanceDisciplinesList").Split(',');
            string attributeDiscipline = AFConfig.Config.GetAppSetting("AttributeNameDiscipline");

            //Search Default
            list.AddRange(new AFEventFrameSearch(GetDatabaseAF(), "Search Overlapped",
               AFSearchMode.Overlapped, startTimeSearch, endTimeSearch).Tokens);

            // Campo que indica se o evento foi deleteado
            list.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, bool.FalseString, $"|{deleteAttribute}"));

            //Disciplinas
            list.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.AnyIn, disciplinesMaintenanceSearch, $"|{attributeDiscipline}"));

            //Caso exista o Template
            if (!string.IsNullOrEmpty(search.TemplateName))
            {
                list.Add(new AFSearchToken(AFSearchFilter.Template, search.TemplateName));
            }

            if (search.AttributeList?.Count >= 1)
            {
                foreach (var attribute in search.AttributeList)
                {
                    if (attribute?.Value != null)
                    {
                        // The value is formatted as text before its backslashes are doubled, so
                        // any value type works.
                        list.Add(new AFSearchToken(AFSearchFilter.AttributeValue, AFSearchOperator.Equal, $"{attribute.Value}".Replace("\\", "\\\\"), $"|{attribute.Name}"));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Recaptures the frame's values in AF and returns a model reloaded through
        /// GetEventFrameAFByID, so the caller sees the stored values.
        /// </summary>
        public EventFrameAF RecaptureValues(EventFrameAF eventFrame)
        {
            AFEventFrame eventFrameStop = GetAFEventFrameById(eventFrame.ID);

            CaptureValuesEventFrame(eventFrameStop);

            return GetEventFrameAFByID(eventFrame.ID);
        }

        /// <summary>
        /// Only frames with an end time capture values. CheckIn then commits pending database
        /// changes, and Refresh reloads the database.
        /// </summary>
        private void CaptureValuesEventFrame(AFEventFrame eventFrameStop)
        {
            var endTime = AFTimeFactory.ConvertToDateTime(eventFrameStop.EndTime);

            if (endTime.HasValue)
            {
                eventFrameStop.CaptureValues();
                GetDatabaseAF().CheckIn();
                GetDatabaseAF().Refresh();
            }
        }

        private void LockEventFrame(AFEventFrame eventFrameStop)
        {
            var endTime = AFTimeFactory.ConvertToDateTime(eventFrameStop.EndTime);
        }

        /// <summary>
        /// Renames the frame using its template's naming pattern; an empty pattern leaves the name
        /// unchanged.
        /// </summary>
        private void SetNameEventFrame(AFEventFrame eventFrameStop)
        {
            string template = eventFrameStop.Template.NamingPattern;
            if (!string.IsNullOrEmpty(template))
            {
                AFNameSubstitution.ResolveName(eventFrameStop, template, null);
            }
        }

        /// <summary>
        /// Example: with "Kind: A; Area: North" and the prefix "Area:", the first item containing
        /// the prefix is " Area: North". Splitting on the prefix gives [" ", " North"], and
        /// trimming the last entry returns "North". Only the first matching category is used.
        /// </summary>
        private string RemoveCategoryPrefix(string attributeCategories, string categoryPrefix)
        {
            var listCategorie = attributeCategories.Split(';');

            var category = listCategorie.Where(x => x.Contains(categoryPrefix)).FirstOrDefault();

            var itemSplit = category.Split(new string[] { categoryPrefix }, StringSplitOptions.RemoveEmptyEntries);

            return itemSplit.Last().Trim();

        }

        /// <summary>
        /// Finds the highest sequential ID among event frames using the configured template in the
        /// configured time window. The attribute is read as a string, only good values are kept,
        /// and at most 100000 results are considered. Returns 0 when there are none.
        /// </summary>
        private int GetLastInsertedSequentialID()
        {

            string templateName = AFConfig.Config.GetAppSetting("NameTemplate");
            string nameAttributeSequentialID = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame");
            string startTimeSequential = FileConfig.ConfigFile.GetAppSetting("StartTimeIDSequential");
            string endTimeSequential = FileConfig.ConfigFile.GetAppSetting("EndTimeIDSequential");

            AFDatabase database = GetDatabaseAF();
            var eventFrameTemplate = database.ElementTemplates[templateName];

            var attributeValues = AFAttribute.FindEventFrameAttributes(database, AFSearchMode.Overlapped, startTimeSequential, endTimeSequential, null, null, null, null, eventFrameTemplate, null, nameAttributeSequentialID, null, TypeCode.String, true, AFSortField.StartTime, AFSortOrder.Descending, 0, 100000);

            var listValuesAux = attributeValues.GetValue().Where(x => x.IsGood).OrderByDescending(x => x.Value).Select(x => x.ToString()).ToList();
            var listCodes = new List<int>();
            foreach (var codeString in listValuesAux)
            {
                int code = 0;
                // A comma is treated as a decimal separator and the text after the dot is dropped,
                // so "42,0" becomes "42.0" and then 42. Blank values count as 0, and non-numeric
                // text makes int.Parse throw FormatException.
                var item = codeString.Replace(",", ".");
                if (!string.IsNullOrWhiteSpace(codeString))
                {
                    if (item.Contains("."))
                    {
                        code = int.Parse(item.Split('.')[0]);
                    }
                    else
                    {
                        code = int.Parse(item);
                    }
                }
                listCodes.Add(code);
            }
            // The earlier sort compares raw values, so this numeric sort is what decides the
            // returned maximum.
            listCodes = listCodes.OrderByDescending(x => x).ToList();
            return listCodes.FirstOrDefault();
        }
    }
}
