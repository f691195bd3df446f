/*
 * Records loss events as PI AF event frames and manages them from creation to deletion. Create
 * validates the line, the times and the template, then builds one frame under the line's "Hidrato"
 * element, writes its attributes and user, checks it in and annotates it. CreateEventsByTemplate
 * slices a time window into fixed-minute pieces and runs each one through Create. UpdateEventFrame
 * applies a status change with its permission, user, annotation, email and type-detail rules.
 * Split makes child frames from a parent and then deletes the parent through Delete, which
 * unlocks, stamps and annotates frames before writing their deletion values. Each public operation
 * runs inside an AFProbe scope.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.DTO;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Requests.Email;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Util;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Melrovio.DallaTra.Log.core.log;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service
{
    public partial class EventFrameService : BaseService, IEventFrameService
    {
        private readonly IAttributeService _attributeService;

        private readonly IEmailService _emailService;

        private readonly IElementService _elementService;
        private readonly ISecurityService _securityService;



        private readonly IAuthorizeService _authorizeService;
        private readonly IScheduledStopService _scheduledStopService;


        /// <summary>
        /// Holds only the injected services; line and discipline lookups are made with new
        /// LineService() and new DisciplineService() inside the methods that need them.
        /// </summary>
        public EventFrameService(

            IAttributeService attributeService,

            IEmailService emailService,
            IElementService elementService,
            ISecurityService securityService,
            IAuthorizeService authorizeService,
            IScheduledStopService scheduledStopService
            )
        {
            _attributeService = attributeService;
            _emailService = emailService;
            _elementService = elementService;
            _securityService = securityService;


            _authorizeService = authorizeService;

            _scheduledStopService = scheduledStopService;

        }

        /// <summary>
        /// Validates the request and writes one new event frame. It returns the same DTO it was
        /// given, with Template replaced by a wrapper around the resolved AF template, not a copy
        /// read back from AF.
        /// </summary>
        public EventFrameAF Create(EventFrameAF eventFrame)
        {

            FWLog.DoLog(LogLevel.INFO, "Create");


            using (var probe = new AFProbe("CreateStop", GetPISystem()))
            {
                FWLog.DoLog(LogLevel.INFO, "GetPISystem() [OK]");
                string nameTemplateElement = AFConfig.Config.GetAppSetting("NameTemplateElementLine");

                FWLog.DoLog(LogLevel.INFO, "nameTemplateElement : " + nameTemplateElement);

                var lineElements = _elementService.GetAFElementsByTemplate(nameTemplateElement);

                FWLog.DoLog(LogLevel.INFO, string.Format("Found {0} afElements", lineElements.Count()));

                FWLog.DoLog(LogLevel.INFO, "eventFrame.Line > " + eventFrame.Line);

                // The line is matched by exact name among the elements of the configured line
                // template. When nothing matches, it throws before any AF object is created.
                var afElementParent = lineElements.Where(x => x.Name == eventFrame.Line).FirstOrDefault() ?? throw new ItemNotFoundException(MessageException.NotFound(eventFrame.Line, "linha", "database", GetDatabaseAF()));

                FWLog.DoLog(LogLevel.INFO, "afElementParent > " + afElementParent.Name);

                // The frame references the line's child element "Hidrato", not the line element
                // itself.
                var afElementLine = afElementParent.Elements["Hidrato"];

                FWLog.DoLog(LogLevel.INFO, string.Format("afElementParent.Elements[\"Hidrato\"] > {0}", afElementLine));

                // The checks run in order (start format, end format, order, future end), so the
                // first one that fails decides the message.
                if (!IsDateTime(eventFrame.StartTime.ToString()))
                {
                    throw new InvalidDateException(MessageException.InvalidFormat("Início"));
                }

                if (!IsDateTime(eventFrame.EndTime.ToString()))
                {
                    throw new InvalidDateException(MessageException.InvalidFormat("Fim"));
                }

                // This is a lifted comparison on nullable times, so if either side is null it is
                // false and does not throw here.
                if (eventFrame.StartTime > eventFrame.EndTime)
                {
                    throw new InvalidDateException(MessageException.StartTimeIsGreaterThanEndTime());
                }

                // The end is made local before it is compared with DateTime.Now. For example, an
                // end of 10:00 local at 09:59 is rejected, while an end equal to the current time
                // passes.
                if (eventFrame.EndTime.Value.ToLocalTime() > DateTime.Now)
                {
                    throw new InvalidDateException(MessageException.EndTimeGreaterThanCurrentDate());
                }

                AFDatabase afDatabase = GetDatabaseAF();
                // A template asked for by name (CreateEventsByTemplate) is used; otherwise the manual one.
                string templateName = eventFrame.Template?.Name ?? AFConfig.Config.GetAppSetting("NameTemplateManual");
                // The result of the lookup is wrapped into the DTO's Template before the null
                // check, so the template name used afterwards is the one AF resolved.
                AFElementTemplate afTemplate = afDatabase.ElementTemplates[templateName];
                eventFrame.Template = new TemplateAF(afTemplate);

                if (afTemplate == null)
                {
                    throw new ItemNotFoundException(MessageException.NotFound(templateName, null, "database", afDatabase));
                }

                // Runs after the template is resolved and before any AF frame exists, so a throw
                // here leaves nothing created.
                CheckExistingEventInPeriod(eventFrame);

                // The initial name is the template name plus the local start text.
                // SetNameEventFrame is applied only after the times have been set.
                AFEventFrame afEventFrame = new AFEventFrame(afDatabase, $"{eventFrame.Template.Name} {eventFrame.StartTime.ToLocalTime().ToString()}", afTemplate);

                afEventFrame.PrimaryReferencedElement = afElementLine;

                //Set In attribute Linha of EventFrame
                AFAttribute afAttributeLineEvent = afEventFrame.Attributes["Linha"];
                // The line row is looked up by the same name. If it is absent, the "Linha" and "ID
                // Linha" values are left unset and creation carries on. Both values are stamped at
                // the local start time.
                Table line = new LineService().GetByName(eventFrame.Line);

                if (line != null)
                {
                    afAttributeLineEvent.SetValue(new AFValue(afAttributeLineEvent, line.Name, eventFrame.StartTime.ToLocalTime()));
                    afAttributeLineEvent.Attributes["ID Linha"].SetValue(new AFValue(afAttributeLineEvent, line.ID, eventFrame.StartTime.ToLocalTime()));
                }

                SetStartTimeAndEndTime(afEventFrame, eventFrame);
                SetNameEventFrame(afEventFrame);

                //Set values of others attributes in eventFrame
                AFValues afValues = _attributeService.GetValuesForAttributesUpdatesEventBase(afEventFrame, eventFrame.Attributes, true);

                // DTO attribute values are written first, and the creating user is written
                // afterwards with the current local time.
                _attributeService.UpdateValuesEventFrames(afValues);
                string userName = _securityService.GetCurrentUserName();
                string attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUser");
                _attributeService.SetAttributeValueEventFrame(afEventFrame, userName, attributeNameUser, new AFTime(DateTime.Now.ToLocalTime()));

                // Values are captured before CheckIn so the stored frame carries them. The lock is
                // cleared only after check-in.
                CaptureValuesEventFrame(afEventFrame);

                //Check in of eventframe
                afEventFrame.CheckIn();

                //Clear Lock of eventframe
                UnlockEventFrame(afEventFrame);

                // The annotation is saved after check-in and records the user from
                // _securityService.
                var annot = new AFAnnotation(afEventFrame);
                annot.Value = $@"O usuário {userName} criou a perda.";
                annot.Creator = userName;
                annot.Save();
                return eventFrame;
            }
        }

        /// <summary>
        /// Splits [StartTime, EndTime) into consecutive events of Offset minutes each. For example,
        /// a start at 00:00, an end at 00:50 and an Offset of 20 create 00:00–00:20, 00:20–00:40
        /// and 00:40–01:00; the last slice runs past the end.
        /// </summary>
        public void CreateEventsByTemplate(CustomEventFrameCreateDTO request)
        {
            // The template name defaults to the manual template when blank, so the TemplateName
            // part of the check below can only fail if that setting is blank.
            if (String.IsNullOrWhiteSpace(request.TemplateName))
                request.TemplateName = AFConfig.Config.GetAppSetting("NameTemplateManual");
            // An Offset of 0 is rejected because the loop below would never advance.
            if (String.IsNullOrWhiteSpace(request.StartTime) || String.IsNullOrWhiteSpace(request.EndTime) || String.IsNullOrWhiteSpace(request.TemplateName) || request.Offset == 0)
            {
                throw new ArgumentException($"Preencha todos os campos para prosseguir! Campos: StartTime(string), EndTime(string), TemplateName(string), Offset(double) EX da data de inicio: *-5d");
            }

            // AFTime parses PI time text such as the relative "*-5d" from the message, and the
            // results are compared in local time.
            var sTime = new AFTime(request.StartTime).LocalTime;
            var eTime = new AFTime(request.EndTime).LocalTime;


            while (sTime < eTime)
            {
                // Only the template name is set; Create resolves it against the AF database.
                // Equipment is used as the line name.
                EventFrameAF eventFrame = new EventFrameAF()
                {
                    StartTime = sTime,
                    EndTime = sTime.AddMinutes(request.Offset),
                    Template = new TemplateAF()
                    {
                        Name = request.TemplateName
                    },
                    Line = request.Equipment
                };


                // The cursor moves before Create runs. If Create throws, the loop stops and the
                // slices already created remain.
                sTime = sTime.AddMinutes(request.Offset);
                Create(eventFrame);
            }

        }

        /// <summary>
        /// Applies a status change to an existing frame. The status decides the permission check,
        /// the status attribute, the user attribute, the annotation text and the discipline
        /// handling.
        /// </summary>
        public EventFrameAF UpdateEventFrame(EventFrameAF eventFrame)
        {

            using (var probe = new AFProbe("PointEvent", GetPISystem()))
            {


                // Only the two detailing statuses need the extra permission; all other statuses
                // skip this check.
                if (eventFrame.StatusEvent == Enum.Enums.EnumStatusEvent.DETAILED || eventFrame.StatusEvent == Enum.Enums.EnumStatusEvent.DETAILED_UPDATE)
                {
                    if (!HasPermissionToPointDetailedEvent(eventFrame))
                    {
                        throw new UnauthorizedException(MessageException.UnauthorizedException());
                    }
                }

                string attributeTypeDetail = AFConfig.Config.GetAppSetting("AttributeTypeDetail");
                // Stays empty unless the status is CREATED or POINTED_DELETE and a discipline is
                // found.
                string typeDetail = "";

                // Get eventframe just for set values of attributes fixed of event (Inicio, Fim, etc)
                AFEventFrame afEventFrame = GetAFEventFrameById(eventFrame.ID);

                // An event without an end cannot be pointed or re-pointed. This is checked before
                // anything is written, so a refused request leaves the event as it was.
                if ((eventFrame.StatusEvent == Enum.Enums.EnumStatusEvent.CREATED || eventFrame.StatusEvent == Enum.Enums.EnumStatusEvent.POINTED_DELETE) && !IsDateTime(eventFrame.EndTime.ToString()))
                    throw new InvalidDateException(MessageException.EventOpenedCantBePointed());

                // The lock is cleared before any attribute is written.
                UnlockEventFrame(afEventFrame);

                //Set values of others attributes in eventFrame
                AFValues values = _attributeService.GetValuesForAttributesUpdatesEventBase(afEventFrame, eventFrame.Attributes, true);

                // Times are set after the value set is built but before it is written.
                SetStartTimeAndEndTime(afEventFrame, eventFrame);

                _attributeService.UpdateValuesAttribute(values);

                // Values are captured only when the DTO carries an end time.
                if (eventFrame.EndTime != null)
                {
                    afEventFrame.CaptureValues();
                }

                string userName = _securityService.GetCurrentUserName();

                string attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUser");
                string attributeNameStatusEvent = AFConfig.Config.GetAppSetting("AttributeNameStatusEvent");

                // POINTED_UPDATE and POINTED_DELETE keep the stored status. Every other status is
                // written as its enum integer value.
                if (eventFrame.StatusEvent != Enum.Enums.EnumStatusEvent.POINTED_UPDATE && eventFrame.StatusEvent != Enum.Enums.EnumStatusEvent.POINTED_DELETE)
                {
                    _attributeService.SetAttributeValueEventFrame(afEventFrame, (int)eventFrame.StatusEvent, attributeNameStatusEvent, new AFTime(DateTime.Now.ToLocalTime()));
                }

                var annot = new AFAnnotation(afEventFrame);

                string messageAnnot = "";
                // Picks the annotation text and the user attribute to stamp. A status not listed
                // keeps an empty message and the generic "AttributeNameUser" setting.
                switch (eventFrame.StatusEvent)
                {
                    case Enum.Enums.EnumStatusEvent.OPENED:
                        messageAnnot = $@"O usuário {userName} salvou os dados sem finalizar o apontamento inicial.";
                        attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUserPoint");
                        break;

                    case Enum.Enums.EnumStatusEvent.POINTED_UPDATE:
                        messageAnnot = $@"O usuário {userName} salvou os dados sem finalizar o apontamento.";
                        attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUserPoint");
                        break;

                    case Enum.Enums.EnumStatusEvent.CREATED:
                        messageAnnot = $@"O usuário {userName} apontou a perda.";
                        attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUserPoint");

                        //Check if is to send email
                        string idDisc = eventFrame.Attributes.Where(x => x.Name.Trim() == AFConfig.Config.GetAppSetting("AttributeNameDiscipline").Trim()).FirstOrDefault().Value.ToString();
                        var newDisc = new DisciplineService().GetById(Guid.Parse(idDisc));

                        //Verify if discipline changed
                        SendDisciplineChangeEmailRequest request = new SendDisciplineChangeEmailRequest();
                        request.EventFrame = eventFrame;
                        request.Discipline = "";
                        // If "DisciplinaOld" has a null value, request.Discipline stays empty.
                        if (eventFrame.Attributes.Where(x => x.Name.Equals("DisciplinaOld")).FirstOrDefault().Value != null)
                        {
                            request.Discipline = eventFrame.Attributes.Where(x => x.Name.Equals("DisciplinaOld")).FirstOrDefault().Value.ToString();
                        }


                        // The email service gets the frame's attributes read back from AF by ID
                        // after the writes above, not the DTO's attributes.
                        _emailService.SendEmailWhenDisciplineChanges(request, GetEventFrameAFByID(eventFrame.ID).Attributes);

                        break;

                    case Enum.Enums.EnumStatusEvent.POINTED_DELETE:
                        messageAnnot = $@"O usuário {userName} reapontou a perda.";
                        attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUserPoint");

                        break;

                    case Enum.Enums.EnumStatusEvent.DETAILED:
                        messageAnnot = $@"O usuário {userName} detalhou a perda.";
                        attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUserDetail");
                        break;

                    case Enum.Enums.EnumStatusEvent.DETAILED_UPDATE:
                        messageAnnot = $@"O usuário {userName} fechou a perda.";
                        attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUserDetail");
                        break;
                }

                // Stamps the user into the attribute chosen by the switch, at the current local
                // time.
                _attributeService.SetAttributeValueEventFrame(afEventFrame, userName, attributeNameUser, new AFTime(DateTime.Now.ToLocalTime()));

                annot.Value = messageAnnot;
                annot.Save();

                // Copies the discipline's TypeDetail into the type-detail attribute. If the
                // discipline is not found, that attribute is left unchanged.
                if (eventFrame.StatusEvent == Enum.Enums.EnumStatusEvent.CREATED || eventFrame.StatusEvent == Enum.Enums.EnumStatusEvent.POINTED_DELETE)
                {
                    string idDiscipline = eventFrame.Attributes.Where(x => x.Name.Trim() == AFConfig.Config.GetAppSetting("AttributeNameDiscipline").Trim()).FirstOrDefault().Value.ToString();

                    Discipline discipline = new DisciplineService().GetById(Guid.Parse(idDiscipline));

                    if (discipline != null)
                    {
                        typeDetail = discipline.TypeDetail;
                        _attributeService.SetAttributeValueEventFrame(afEventFrame, typeDetail, attributeTypeDetail, new AFTime(DateTime.Now.ToLocalTime()));
                    }
                }

                // Commits through the database's CheckIn rather than the frame's own.
                GetDatabaseAF().CheckIn();
                return eventFrame;
            }
        }

        /// <summary>
        /// Replaces one event with the events in SplitEvents. Each child copies the parent's
        /// template and referenced element and gets the sequential ID "parent.N". The parent is
        /// deleted once every child is built. It returns true whenever no exception occurs.
        /// </summary>
        public bool Split(EventFrameSplitDTO splitDTO)
        {
            using (var probe = new AFProbe("SplitEvents", GetPISystem()))
            {
                // The parent is read in two forms: the DTO gives times and attributes, and the AF
                // object gives the template, the element and the ID.
                EventFrameAF oldEventSplitGet = GetEventFrameAFByID(splitDTO.EventBase.ID);
                AFEventFrame oldAFEventFrameSplit = GetAFEventFrameById(splitDTO.EventBase.ID);

                UnlockEventFrame(oldAFEventFrameSplit);

                int childCounter = 1;

                foreach (var newEventInSplit in splitDTO.SplitEvents)
                {
                    string attributeSequentialID = "";

                    newEventInSplit.StartTime = newEventInSplit.StartTime.ToLocalTime();
                    newEventInSplit.EndTime = newEventInSplit.EndTime?.ToLocalTime();

                    // Each child is checked inside the loop. An open parent (with no end) accepts
                    // any child start.
                    if (oldEventSplitGet.EndTime != null && newEventInSplit.StartTime > oldEventSplitGet.EndTime)
                        throw new NewStartTimeIsGreaterThanEndTimeSplitException(MessageException.NewStartTimeIsGreaterThanEndTimeSplit(newEventInSplit.StartTimeView, oldEventSplitGet.EndTimeView));

                    AFDatabase afDatabase = GetDatabaseAF();
                    // The database is refreshed before each child frame is constructed on it.
                    afDatabase.Refresh();
                    AFEventFrame newEventFrameInSplit = new AFEventFrame(afDatabase, $"{oldAFEventFrameSplit.Template.Name}{newEventInSplit.StartTimeView}", oldAFEventFrameSplit.Template);

                    SetStartTimeAndEndTime(newEventFrameInSplit, newEventInSplit);

                    newEventFrameInSplit.PrimaryReferencedElement = oldAFEventFrameSplit.PrimaryReferencedElement;

                    SetNameEventFrame(newEventFrameInSplit);

                    //Set values of others attributes in eventFrame
                    newEventInSplit.Attributes.ForEach(x => x.OffSet = oldEventSplitGet.StartTime.ToLocalTime().AddMinutes(-(x.StartTime.ToLocalTime() - newEventInSplit.StartTime).TotalMinutes));
                    AFValues afValues = _attributeService.GetValuesForAttributesUpdatesEventBase(newEventFrameInSplit, newEventInSplit.Attributes, true);


                    _attributeService.UpdateValuesEventFrames(afValues);
                    string userName = HttpContext.Current.User.Identity.Name;
                    string attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUser");
                    _attributeService.SetAttributeValueEventFrame(newEventFrameInSplit, userName, attributeNameUser, new AFTime(DateTime.Now.ToLocalTime()));

                    attributeSequentialID = AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame");

                    // The parent's sequential ID has commas turned into dots. An ID of "12" gives
                    // the children "12.1", "12.2" and so on; "12,5" gives "12.5.1". A missing,
                    // blank or "0" ID throws.
                    string idSequence = splitDTO.EventBase.Attributes.Find(x => x.Name.Trim() == attributeSequentialID.Trim())?.Value.ToString().Replace(",", ".");

                    if (string.IsNullOrWhiteSpace(idSequence) || idSequence == "0")
                    {
                        throw new Exception(MessageException.SequentialIdIsNullEventSplit());
                    }

                    _attributeService.SetAttributeValueEventFrame(newEventFrameInSplit, $"{idSequence}.{childCounter}", attributeSequentialID, new AFTime(DateTime.Now.ToLocalTime()));

                    var annot = new List<AFAnnotation>();

                    // Each iteration adds another "divided" annotation to the parent, so the
                    // parent gets one for every child. Both annotations are saved in one call.
                    annot.Add(new AFAnnotation(oldAFEventFrameSplit) { Value = $"O usuário {userName} dividiu a perda." });
                    annot.Add(new AFAnnotation(newEventFrameInSplit) { Value = $"O usuário {userName} criou o evento a partir da divisão do evento pai {oldAFEventFrameSplit.ID}" });
                    AFAnnotation.Save(annot);

                    CaptureValuesEventFrame(newEventFrameInSplit);

                    childCounter++;
                }

                // The parent is removed only after the loop, through the list-based Delete, and
                // the database is checked in after that.
                Delete(oldAFEventFrameSplit.ID);

                GetDatabaseAF().CheckIn();
                return true;
            }
        }

        /// <summary>
        /// Deletes the given frames. It clears any locks, gathers the deletion values, stamps the
        /// user and annotation on each frame, then writes all the values in one call and checks in
        /// the database.
        /// </summary>
        public void Delete(List<Guid> idEvents)
        {

            using (var probe = new AFProbe("DeleteEventFrame", GetPISystem()))
            {



                List<AFEventFrame> eventFrames = GetAFEventFramesByID(idEvents);
                // Only frames that are already locked are unlocked, in parallel, before any writes
                // are made.
                var alreadyLocked = eventFrames.Where(x => x.IsLocked).ToList();
                if (alreadyLocked.Any())
                {
                    Parallel.ForEach(alreadyLocked, ef => UnlockEventFrame(ef));
                }


                var values = new AFValues();
                var list = new List<AFAnnotation>();

                foreach (var eventFrame in eventFrames)
                {
                    // The deletion values of all frames are gathered into one AFValues and written
                    // once after the annotations are saved.
                    var valueToCapture = _attributeService.GetValuesForDeleteEventFrame(eventFrame);
                    values.AddRange(valueToCapture);

                    var annot = new AFAnnotation(eventFrame);

                    // The user comes from the HTTP context for every frame and is written at the
                    // current local time.
                    string userName = HttpContext.Current.User.Identity.Name;
                    string attributeNameUser = AFConfig.Config.GetAppSetting("AttributeNameUser");
                    _attributeService.SetAttributeValueEventFrame(eventFrame, userName, attributeNameUser, new AFTime(DateTime.Now.ToLocalTime()));

                    annot.Value = $"O usuário {userName} excluiu a perda.";
                    list.Add(annot);

                }

                // The annotations are saved as one batch, which is skipped when no frames were
                // found.
                if (list.Any())
                    AFAnnotation.Save(list);
                _attributeService.UpdateValuesEventFrames(values);

                GetDatabaseAF().CheckIn();
            }
        }

        /// <summary>
        /// Wraps a single ID in a list so it follows the same path as a batch delete.
        /// </summary>
        public void Delete(Guid idEvent)
        {
            Delete(new List<Guid>() { idEvent });
        }
    }
}
