/*
 * Groups string keys into the nested classes General, AF and CommonAttributes. Each value, passed
 * to Config.GetAppSetting, is matched against the AF configuration table ignoring case, because
 * TableConfigurationAF upper-cases both stored and requested keys. A key that is absent, or whose
 * value is blank, makes Config.GetAppSetting log an error and return null, so callers see null
 * rather than an exception.
 */
namespace Melrovio.DallaTra.Configuration.AFConfig
{
    public class ConstantsKey
    {
        /// <summary>
        /// Nesting only groups the C# names; General, AF and CommonAttributes keys all live in one
        /// flat key space in the same table.
        /// </summary>
        public class General
        {
            /// <summary>
            /// The table key is the string value, IntevalSearchDefaultHours, not the constant name,
            /// so the table row must use those letters (in any case).
            /// </summary>
            public const string IntervalSearchDefault = "IntevalSearchDefaultHours";
            public const string AFRpcMetricEnable = "AFRpcMetricEnable";
            public const string StartShifts = "StartShifts";
            public const string TimeMaxIntervalUnifyEvents = "TimeMaxIntervalUnifyEvents";
            public const string SheetName = "SheetName";
            public const string WorkbookName = "WorkbookName";
        }

        /// <summary>
        /// Values across General, AF and CommonAttributes are distinct even ignoring case, so each
        /// constant reaches its own row; a new value differing from an existing one only in letter
        /// case would reach the same row.
        /// </summary>
        public class AF
        {
            public const string SitePlantAF = "SitePlantAF";
            /// <summary>
            /// Several AF constants have a name that differs from their key string:
            /// TemplateStopName looks up TemplateStopAF, and the other Template constants here
            /// likewise end their key with AF.
            /// </summary>
            public const string TemplateStopName = "TemplateStopAF";
            public const string TemplateManualName = "TemplateManualAF";
            public const string TemplateAutomaticoName = "TemplateAutomaticoAF";
            public const string TemplateArea = "TemplateAreaAF";
            public const string TemplateSubArea = "TemplateSubAreaAF";
            public const string TemplateEquipamento = "TemplateEquipamentoAF";
            public const string CategoryTemplateAvailable = "CategoryTemplateAvailable";
            public const string CategoryTemplateAvailableInsert = "CategoryTemplateAvailableInsert";
            public const string CategoryReferencedAttribute = "CategoryReferencedAttribute";
            public const string CategoryAttributeReferencePrefix = "CategoryAttributeReferencePrefix";
            public const string CategoryColumnReferencePrefix = "CategoryColumnReferencePrefix";
            public const string CategoryAttributeEquipment = "CategoryAttributeEquipment";
            public const string CategoryElementEquipment = "CategoryElementEquipment";
            public const string CategoryElementEquipmentId = "CategoryElementEquipmentId";
            public const string CategoryAtributeAvailablePoint = "CategoryAtributeAvailablePoint";
            public const string CategoryAtributeAvailableDetailing = "CategoryAtributeAvailableDetailing";
            public const string CategoryAttributeRequired = "CategoryAttributeRequired";
            public const string CategoryElementTypeEquipment = "CategoryElementTypeEquipment";
            public const string CategoryAttributeChildAttributePrefix = "CategoryAttributeChildAttributePrefix";
            public const string CategoryAttributeAvailableGroupingGraphics = "CategoryAttributeAvailableGroupingGraphics";
            public const string CategoryAttributeAvailableFilterGraphics = "CategoryAttributeAvailableFilterGraphics";
            public const string AttributeNameShip = "AttributeNameShip";
            public const string AttributeNameMaterial = "AttributeNameMaterial";
            public const string MaintenanceDisciplinesList = "MaintenanceDisciplinesList";
            public const string OperationProcessDisciplinesList = "OperationProcessDisciplinesList";
            public const string AttributeNameDiscipline = "AttributeNameDiscipline";
            public const string CategoryTemplateCanUpdateTime = "CategoryTemplateCanUpdateTime";
            public const string AttributeNameUser = "AttributeNameUser";
            public const string AttributeNameSystemBalance = "AttributeNameSystemBalance";
            public const string AttributeNameStatusEvent = "AttributeNameStatusEvent";
            public const string CategoryAttributeSystem = "CategoryAttributeSystem";
            public const string CategoryAtributeUnavailableCopy = "CategoryAtributeUnavailableCopy";
            public const string CategoryAtributeAvailableCopy = "CategoryAtributeAvailableCopy";
            /// <summary>
            /// CategoryElementArea
            /// </summary>
            public const string CategoryElementArea = "CategoryElementArea";

            /// <summary>
            /// CategoryElementSubArea
            /// </summary>
            public const string CategoryElementSubArea = "CategoryElementSubArea";

            /// <summary>
            /// CategoryAttributeElementReference
            /// </summary>
            public const string CategoryAttributeElementReference = "CategoryAttributeElementReference";

            /// <summary>
            /// CategoryAttributeElementPrefix
            /// </summary>
            public const string CategoryAttributeElementPrefix = "CategoryAttributeElementPrefix";

            /// <summary>
            /// CategoryAttributeAvailableFilterEvents
            /// </summary>
            public const string CategoryAttributeAvailableFilterEvents = "CategoryAttributeAvailableFilterEvents";

            /// <summary>
            /// CategoryAttributeAvailableCreateEvent
            /// </summary>
            public const string CategoryAttributeAvailableCreateEvent = "CategoryAttributeAvailableCreateEvent";

            public const string CategoryElementsReference = "CategoryElementsReference";
            public const string PrefixNameIdentity = "PrefixNameIdentity";
            public const string AdministratorGroup = "AdministratorGroup";
            public const string EventFrameTemplateBase = "EventFrameTemplateBase";
            public const string CategoryAtributeOperationProcess = "CategoryAtributeOperationProcess";
            public const string CategoryAtributeAvailableMaintenance = "CategoryAtributeAvailableMaintenance";
            public const string AttributeNameUserPoint = "AttributeNameUserPoint";
            public const string AttributeNameUserDetail = "AttributeNameUserDetail";
            public const string AttributeTypeDetail = "AttributeTypeDetail";
            public const string BaseTemplate = "BaseTemplate";
            public const string AttributeNameLoss = "AttributeNameLoss";
            public const string GoalMTTR = "GoalMTTR";
            public const string GoalMTBF = "GoalMTBF";
            public const string CategoryAttributeExportExcel = "CategoryAttributeExportExcel";
            public const string OrderAttributesExcel = "OrderAttributesExcel";
            public const string CategoryListEvents = "CategoryListEvents";
            public const string AttributeNameLine = "AttributeNameLine";

            /// <summary>
            /// AttributeNameLoss, AttributeNameLossM3 and AttributeNameLossT are three separate
            /// keys; the suffix is part of the string looked up, so each needs its own row, and the
            /// same holds for the two forecast keys below.
            /// </summary>
            public const string AttributeNameLossM3 = "AttributeNameLossM3";
            public const string AttributeNameLossT = "AttributeNameLossT";

            public const string AttributeNameLossForecastM3 = "AttributeNameLossForecastM3";
            public const string AttributeNameLossForecastT = "AttributeNameLossForecastT";

            public const string AttributeNameEvento = "AttributeNameEvento";
            public const string AttributeIdEvento = "AttributeIdEvento";

            public const string AttributeIdArea = "AttributeIdArea";

            public const string AttributeEndTime = "AttributeEndTime";

            /// <summary>
            /// The key string is AttrtibuteObservacoes exactly as written here, so the table row
            /// must carry those letters, in any case.
            /// </summary>
            public const string AttrtibuteObservacoes = "AttrtibuteObservacoes";

            /// <summary>
            /// AttributeNameDisciplina and AttributeNameDiscipline differ in the final letter, so
            /// they are two keys, each reading its own row.
            /// </summary>
            public const string AttributeNameDisciplina = "AttributeNameDisciplina";
			
			public const string AttributeNameTag = "AttributeNameTag";
        }

        /// <summary>
        /// CommonAttributes keys use the same table and the same case-insensitive lookup as the AF
        /// keys.
        /// </summary>
        public class CommonAttributes
        {
            public const string AttributeDelete = "AttributeDelete";
            public const string AttributeSequecialIDEventFrame = "AttributeSequecialIDEventFrame";
            /// <summary>
            /// NameTemplateEventFrame looks up the key NameTemplate, which is also the start of
            /// NameTemplateElementLine, NameTemplateLine and NameTemplateManual; lookups match the
            /// whole key, so these do not collide.
            /// </summary>
            public const string NameTemplateEventFrame = "NameTemplate";
            public const string NameTemplateElementLine = "NameTemplateElementLine";
            public const string OrderAttributeFilter = "OrderAttributeFilter";
            public const string NameTemplateLine = "NameTemplateLine";
            public const string OrderAttributePointInitial = "OrderAttributePointInitial";
            public const string OrderAttributeDetailMaintenance = "OrderAttributeDetailMaintenance";
            public const string OrderAttributeDetailOperationProcess = "OrderAttributeDetailOperationProcess";
            public const string OrderAttributesGraphics = "OrderAttributesGraphics";
            public const string NameTemplateManual = "NameTemplateManual";
        }

    }
}
