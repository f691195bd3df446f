/*
 * Implements the merge, copy and search operations on PI AF event frames for the event-frame
 * service. Merging and copying both follow the same sequence: unlock the affected frames, change
 * them, lock them again, and finally call CheckIn on the AF database so that every pending edit is
 * committed together. The search methods build an AFEventFrameSearch from the tokens produced for
 * a SearchEvent. Most of them then convert the AF results into EventFrameAF models sorted newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OSIsoft.AF.EventFrame;
using Melrovio.DallaTra.Configuration;
using OSIsoft.AF.Search;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Portal.Model;
using OSIsoft.AF.Time;
using OSIsoft.AF;
using System.Web;
using OSIsoft.AF.Data;
using Melrovio.DallaTra.Util.Extensions;
using System.Data;
using OSIsoft.AF.PI;
using Melrovio.DallaTra.Log;
using OSIsoft.AF.Asset;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        /// <summary>
        /// The base event absorbs the others. It takes the earliest start and the latest end among
        /// all selected frames, it is renamed and annotated with the current user, and every other
        /// selected frame is deleted.
        /// </summary>
        public void UnifyEvents(List<Guid> idsEvents, Guid idEventBase)
        {
            using (var afProbe = new AFProbe("UnifyEvents", GetPISystem()))
            {
                // GEtting events from AF by ID
                List<EventFrameAF> eventFramesAF = GetEventFrameAFsByID(idsEvents);

                // Is possible unify? Categories and description 
                CheckIsPossibleUnifyEvents(eventFramesAF);

                // Defining event base witch will be the remaining event
                EventFrameAF eventBase = eventFramesAF.Where(x => x.ID.Equals(idEventBase)).First();
                UpdateEventFrame(eventBase);

                // getting AFEvents's
                List<AFEventFrame> afEventFrames = GetAFEventFramesByID(idsEvents);

                // Unlock locked event's
                List<AFEventFrame> eventFrameLocked = afEventFrames.Where(x => x.IsLocked != false).ToList();
                // Locked frames are unlocked in parallel before any times are changed or any
                // frames are deleted.
                if (eventFrameLocked.Any())
                {
                    Parallel.ForEach(eventFrameLocked, ef => { UnlockEventFrame(ef); });
                }

                
                AFEventFrame afEventFrameBase = afEventFrames.Where(x => x.ID.Equals(idEventBase)).First();
                // Start and end can come from different frames. For example, frames at 08:00–09:00
                // and 08:30–10:00 produce a merged span of 08:00–10:00.
                AFEventFrame first = afEventFrames.OrderBy(x => x.StartTime).First();
                AFEventFrame last = afEventFrames.OrderByDescending(x => x.EndTime).First();

                // This model carries the base ID, the base template and the merged span in local
                // time, and serves only as the input to the overlap check below.
                EventFrameAF eventSearchExisting = new EventFrameAF()
                {
                    ID = eventBase.ID,
                    StartTime = first.StartTime.LocalTime,
                    EndTime = last.EndTime.LocalTime,
                    Template = eventBase.Template
                };

                // The merged span is checked against existing events before any frame is modified.
                // The selected ids are passed along with it.
                CheckExistingEventInPeriod(eventSearchExisting, idsEvents);


                // Set the Event's
                SetStartTimeAndEndTime(afEventFrameBase, eventSearchExisting);
                SetNameEventFrame(afEventFrameBase);
                // Deleted other events in this search
                var idsDeleteEvents = idsEvents.Where(x => !x.Equals(idEventBase)).ToList();
                // Every selected id except the base is deleted. This includes repeated entries,
                // because the filter removes only ids equal to idEventBase.
                AFEventFrame.DeleteEventFrames(GetPISystem(), idsDeleteEvents);

                // Unlocking to give annotation
                UnlockEventFrame(afEventFrameBase);




                var annotation = new AFAnnotation(afEventFrameBase);
                // HttpContext.Current is null outside an ASP.NET request, so this line needs a
                // request context.
                var user = HttpContext.Current.User.Identity.Name;
                var nameAttribute = AFConfig.Config.GetAppSetting("AttributeNameUser");
                // The acting user is written to the attribute named by the "AttributeNameUser"
                // setting, stamped with the current local time.
                _attributeService.SetAttributeValueEventFrame(afEventFrameBase, user, nameAttribute, new AFTime(DateTime.Now.ToLocalTime()));
                annotation.Value = "O usuário " + user + " unificou as perdas.";
                annotation.Save();

                // Locking event
                LockEventFrame(afEventFrameBase);
                // CheckIn runs after the base frame is locked again, so the times, the name, the
                // deletions, the annotation and the lock are all committed in one step.
                GetDatabaseAF().CheckIn();
            }
        }

        /// <summary>
        /// Copies the base event's attribute values onto each target event. The base itself is
        /// fetched but never unlocked, written or relocked.
        /// </summary>
        public void PasteJustification(Guid idEventBase, List<Guid> idsEventsTarget)
        {
            using (var afProbe = new AFProbe("PasteJustification", GetPISystem()))
            {
                // The base is added to the target list when it is missing, so a single fetch
                // returns both the base and the targets.
                if (!idsEventsTarget.Any(x => x.Equals(idEventBase)))
                {
                    idsEventsTarget.Add(idEventBase);
                }

                List<AFEventFrame> afEventFrames;

                List<EventFrameAF> listEvent = GetEventFrameAFsByID(idsEventsTarget, out afEventFrames);

                EventFrameAF eventBase = listEvent.Where(x => x.ID.Equals(idEventBase)).First();

                AFValues attributesForSavingAFEvents = new AFValues();

               // FirstOrDefault yields null when no AF frame matches the base ID.
               AFEventFrame afEventFrameBase = afEventFrames.Where(x => x.ID == eventBase.ID).FirstOrDefault();

               
                // Reconstruindo os nomes dos atributos com o caminho completo alterando somente a ramificação do atributo para o do elemento sendo salvo.
                eventBase.Attributes.ForEach(x => x.Name = _attributeService.GetAFAttributeNameFromID(x, afEventFrameBase));


                //Removendo os atributos que não devem ser copiados entre as perdas
                var categoryUnavailableCopy = AFConfig.Config.GetAppSetting("CategoryAtributeUnavailableCopy");
                // Attributes with no categories are kept. Any attribute whose category string
                // contains the configured text, even as a substring, is left out of the copy.
                eventBase.Attributes = eventBase.Attributes.Where(x => x.CategoriesString == null || !x.CategoriesString.Contains( categoryUnavailableCopy)).ToList();

                // In the first pass each target is unlocked and its new values are collected. All
                // the values are then written in one batch.
                foreach (AFEventFrame afEventFrame in afEventFrames)
                {
                    if (!afEventFrame.ID.Equals(eventBase.ID))
                    {
                        UnlockEventFrame(afEventFrame);

                        attributesForSavingAFEvents.AddRange(_attributeService.GetValuesForAttributesUpdatesEventBase(afEventFrame, eventBase.Attributes, true));
                    }
                }

                // Update values for event's
                _attributeService.UpdateValuesEventFrames(attributesForSavingAFEvents);

                // The second pass runs only after the batch update, so each target captures its
                // new values before it is locked again.
                foreach (AFEventFrame ef in afEventFrames)
                {
                    if (!ef.ID.Equals(eventBase.ID))
                    {
                        CaptureValuesEventFrame(ef);

                        // Locking event
                        LockEventFrame(ef);
                    }
                }
                GetDatabaseAF().CheckIn();
            }
        }

        /// <summary>
        /// Rejects an inverted range (equal start and end are allowed) and then searches with a
        /// zero cache timeout and interval. The found sequence is returned unmaterialized, and the
        /// callers below enumerate it.
        /// </summary>
        public IEnumerable<AFEventFrame> GetEventsOnMemory(SearchEvent search)
        {
            if (search.StartTime > search.EndTime)
            {
                throw new CustomException.InvalidDateException(Util.MessageException.StartTimeIsGreaterThanEndTime());
            }

            IEnumerable<AFEventFrame> result;

            using (var afProbe = new AFProbe("GetEventsByRequest", GetPISystem()))
            {
                AFEventFrameSearch eventFramesSearch = new AFEventFrameSearch(GetDatabaseAF(), @"Find EventFrames Events by Request", GetListAFSearchTokenBase(search))
                {
                    ThrowOnError = true,
                    CacheTimeout = TimeSpan.FromMinutes(0),
                    CacheInterval = TimeSpan.FromMinutes(0)
                };

                result = eventFramesSearch.FindObjects();
            }

            return result;
                
        }

        public IEnumerable<EventFrameAF> GetEventsByRequest(SearchEvent search)
        {
            var resultEventFrames = GetEventsOnMemory(search);

            

            // Converts the AF results to models and orders them newest first by StartTime.
            return GetEventFramesAFFromAFEventFramesForSearch(resultEventFrames.ToList()).OrderByDescending(x => x.StartTime);

        }

        /// <summary>
        /// Prepares search results for spreadsheet export. Only attributes in the configured export
        /// category are kept, in the configured order; the loss value is rounded, and the equipment
        /// id is replaced by the element name.
        /// </summary>
        public IEnumerable<EventFrameAF> GetEventsByRequestForExcel(SearchEvent search)
        {
            var eventFrames = GetEventsByRequest(search).ToList();

            var attrCategoryExcel = AFConfig.Config.GetAppSetting("CategoryAttributeExportExcel");
            var orderAttributesExcel = AFConfig.Config.GetAppSetting("OrderAttributesExcel");
            var attrNameLoss = AFConfig.Config.GetAppSetting("AttributeNameLoss");
            foreach (var eventFrame in eventFrames)
            {
                // The order list is a comma-separated setting, split without trimming, so names
                // must match exactly.
                var orderAttrbitutesList = orderAttributesExcel.Split(',').ToList();
                // Unlike the copy filter, attributes with null categories are excluded here.
                eventFrame.Attributes = eventFrame.Attributes.Where(x => x.CategoriesString != null && x.CategoriesString.Contains(attrCategoryExcel)).ToList();
                eventFrame.Attributes = _attributeService.OrderByNameList(eventFrame.Attributes, orderAttrbitutesList);

                var attrEquipment = eventFrame.Attributes.FirstOrDefault(x => x.Name == "Equipamento");
                var attrEquipmentId = eventFrame.Attributes.FirstOrDefault(x => x.Name == "ID Equipamento");
                var attrLoss = eventFrame.Attributes.FirstOrDefault(x => x.Name == attrNameLoss);

                if (attrLoss != null)
                {
                    // The loss value is parsed from its text and rounded to two decimals, so
                    // 12.3456 becomes 12.35.
                    attrLoss.Value = Math.Round(attrLoss.Value.ToString().ParseDouble(), 2);
                }

                if (attrEquipment != null && attrEquipmentId != null)
                {
                    // When the stored id parses to Guid.Empty, no element is looked up and
                    // "Equipamento" keeps its existing value.
                    if (attrEquipmentId.Value.ToString().ParseGuid() != Guid.Empty)
                    {
                        var element = _elementService.GetElementAFByID(attrEquipmentId.Value.ToString().ParseGuid());
                        attrEquipment.Value = element.Name;
                    }
                    
                    // Ensure the "ID Equipamento" attribute is not persisted in the excel export.
                    eventFrame.Attributes.Remove(attrEquipmentId);
                }
            }
            return eventFrames;
        }


        /// <summary>
        /// TotalRecords counts every frame the search found. The search criteria are also passed to
        /// the model conversion.
        /// </summary>
        public Portal.Model.DTO.EventFrameDTO GetEventsByRequestLazy(SearchEvent search)
        {
            var resultEventFrames = GetEventsOnMemory(search);

            return new Portal.Model.DTO.EventFrameDTO
            {
                
                EventFrames = GetEventFramesAFFromAFEventFramesLazy(resultEventFrames.ToList(), search).OrderByDescending(x => x.StartTime).ToList(),
                TotalRecords = resultEventFrames.Count()
            };


        }

        /// <summary>
        /// Busca eventos no PI pelo nome da programção, tipo de evento e data
        /// </summary>
        /// <param name="search">Filtros de pesquisa</param>
        public IEnumerable<EventFrameAF> GetMaintenanceEventsByRequest(SearchEvent search)
        {
            // This performs the same range validation as GetEventsOnMemory, but builds its tokens
            // with the maintenance token builder.
            if (search.StartTime > search.EndTime)
            {
                throw new CustomException.InvalidDateException(Util.MessageException.StartTimeIsGreaterThanEndTime());
            }

            IEnumerable<AFEventFrame> resultEventFrames;

            using (var afProbe = new AFProbe("GetMaintenanceEventsByRequest", GetPISystem()))
            {

                AFEventFrameSearch eventFramesSearch = new AFEventFrameSearch(GetDatabaseAF(), @"Find EventFrames Events by Request To Maintenance", GetListAFSearchTokenMaintenance(search))
                {
                    ThrowOnError = true,
                    CacheTimeout = TimeSpan.FromMinutes(0),
                    CacheInterval = TimeSpan.FromMinutes(0)
                };

                // Unlike GetEventsOnMemory, this calls FindEventFrames and converts the results
                // directly.
                resultEventFrames = eventFramesSearch.FindEventFrames();
            }

            return GetEventFramesAFFromAFEventFramesForSearch(resultEventFrames.ToList()).OrderByDescending(x => x.StartTime);


        }

        /// <summary>
        /// Uses a ten-minute cache instead of zero and returns raw AF frames, newest first.
        /// </summary>
        public IEnumerable<AFEventFrame> GetAFEventsByRequest(SearchEvent search)
        {
            // The search is disposed once its results are read, which releases its server cache.
            using (var eventFramesSearch = new AFEventFrameSearch(GetDatabaseAF(), @"Find EventFrames Events by Request", GetListAFSearchToken(search))
            {
                ThrowOnError = true,
                CacheTimeout = TimeSpan.FromMinutes(10),
                CacheInterval = TimeSpan.FromMinutes(10)
            })
            {
                // ToList reads every result while the search is still alive. Deferred enumeration
                // after the using block would run against a disposed search.
                IEnumerable<AFEventFrame> resultEventFrames = eventFramesSearch.FindEventFrames().ToList();

                return resultEventFrames.OrderByDescending(x => x.StartTime);
            }
        }

        public AFEventFrame GetAFEventFrameById(Guid id)
        {
            using (var afProbe = new AFProbe("GetEventsByID", GetPISystem()))
            {
                var database = GetDatabaseAF();

                // A single ID token restricts the search to the one requested frame.
                var searchTokens = new List<AFSearchToken>
                {
                    new AFSearchToken(
                        AFSearchFilter.ID, id.ToString(), null)
                };

                var eventFramesSearch = new AFEventFrameSearch(database, @"Find EventFrames by Ids", searchTokens)
                { ThrowOnError = true };
                var resultEventFrames = eventFramesSearch.FindEventFrames();
                // An empty result becomes ItemNotFoundException instead of a null return.
                if (!resultEventFrames.Any())
                {
                    throw new CustomException.ItemNotFoundException(Util.MessageException.NotFound(id, "", "database", database));
                }
                return resultEventFrames.FirstOrDefault();

            }
        }
    }
}
