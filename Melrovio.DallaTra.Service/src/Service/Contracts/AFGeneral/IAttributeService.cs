/*
 * Contract for attribute work in the AF layer: reading and setting attribute values on event
 * frames, gathering AFValues for batch updates and logging their errors, storing files in
 * attributes, and listing, filtering, ordering and configuring AttributeAF models. Members mix AF
 * SDK types such as AFEventFrame, AFAttribute and AFValues with the portal's AttributeAF, so
 * implementations translate between the two.
 */
using System;
using System.Collections.Generic;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Time;
using OSIsoft.AF.EventFrame;
using System.Data;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface IAttributeService
    {
        AFAttribute GetAttributeEventFrame(AFEventFrame eventFrame, string attributeName);
        AttributeAF GetAttributeAFEventFrame(AFEventFrame eventFrame, string attributeName);

        AFValue GetAttributeValueEventFrame(AFEventFrame eventFrame, object value, string attributeName);
        AFValue GetAttributeValueEventFrameEnd(AFEventFrame eventFrame, object value, string attributeName);

        /// <summary>
        /// Like both SetAttributeValueEventFrame overloads, this setter takes an AFTime startTime
        /// along with the value and the attribute name.
        /// </summary>
        void SetAttributeValueEventFramePrimaryElement(AFEventFrame eventFrame, object value, string attributeName,
            AFTime startTime);

        void SetAttributeValue(AFAttribute attr, object value);

        void SetAttributeValueEventFrame(AFEventFrame eventFrame, object value, string attributeName,
            AFTime startTime);

        /// <summary>
        /// Both update methods take a whole AFValues batch; LogErrorUpdateValues accepts the
        /// AFErrors&lt;AFValue&gt; form in which the AF SDK reports per-value failures of such a
        /// batch.
        /// </summary>
        void UpdateValuesEventFrames(AFValues newValuesStop);

        void UpdateValuesAttribute(AFValues newValuesStop);

        void LogErrorUpdateValues(AFErrors<AFValue> errors);

        /// <summary>
        /// Overloaded on the source of the file: a path string here, an existing AFFile in the next
        /// member.
        /// </summary>
        void SetValueFileToAttribute(string path, AFAttribute attribute);

        void SetValueFileToAttribute(AFFile file, AFAttribute attribute);
        /// <summary>
        /// The two GetAttributeValueEvent overloads differ only by an explicit attribute Guid.
        /// </summary>
        AFValue GetAttributeValueEvent(AFEventFrame eventFrame, AttributeAF attributeAF, Guid attributeID);
       
        AFValue GetAttributeValueEvent(AFEventFrame eventFrame, AttributeAF attributeAF);
        string GetAFAttributeNameFromID(AttributeAF attributeAF, AFEventFrame afEventFrame);
        AFValues GetValuesForDeleteEventFrame(AFEventFrame eventFrameStop);
        /// <summary>
        /// findByName is optional and defaults to false.
        /// </summary>
        AFValues GetValuesForAttributesUpdatesEventBase(AFEventFrame aFeventFrame, List<AttributeAF> attributes, bool findByName = false);
        IEnumerable<AttributeAF> GetAttributesFromTemplatesAvailable();
        IEnumerable<AttributeAF> GetAttributesAvailableToFilter();
        List<AttributeAF> OrderByNameList(List<AttributeAF> attributeAFs, List<string> listNameAttributes);
        AttributeAF GetAttributeSystem();
        List<AttributeAF> GetAttributesAvailableToCreateEvents();
        List<AttributeAF> GetAttributesForPointInitial();
        List<AttributeAF> GetAFAttributesByCategory(string categoryName);
        List<AttributeAF> ConfigureAttributes(List<AttributeAF> attributeAFs);
        void SetOptionsTableAttribute(AttributeAF attributeAF);
        string RemovePrefixCategoryElements(string categoryPrefix, string category);
        DataTable GetDataTableAttribute(List<AttributeAF> attributes, string nameAttribute);
        AFAttribute GetAttributeByEventFrame(AFEventFrame eventFrame, string nameAttribute);
        /// <summary>
        /// Third SetAttributeValueEventFrame overload, adding attributeChild between the attribute
        /// name and the start time.
        /// </summary>
        void SetAttributeValueEventFrame(AFEventFrame eventFrame, object value, string attributeName, string attributeChild,
            AFTime startTime);
        string GetAFAttributeNameFromName(AttributeAF attributeAF, AFEventFrame afEventFrame);
        AFValues GetValuesForAttributesUpdatesEventBaseScheduler(AFEventFrame aFeventFrame, AFEventFrame oldAFeventFrame, List<AttributeAF> attributes);
    }
}
