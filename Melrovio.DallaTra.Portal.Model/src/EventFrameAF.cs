/*
 * Holds an AF event frame's times, template, attributes and status for the portal, with formatted
 * views of start, end and elapsed time. GetAttributeValues expects Attributes to be filled with
 * AttributeAF items first. It reads all matching event frame attributes in one batch into Values,
 * then turns each into a typed Value and, for lookups, booleans and references, a ValueReference.
 * GetValueFromAFValue searches that batch by attribute name, so it returns null until
 * GetAttributeValues has run. GetStatusEvent separately reads the configured status attribute into
 * StatusEvent.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Enum;
using Melrovio.DallaTra.Portal.Model.EntityModel;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Portal.Model
{
    public class EventFrameAF : ObjectAF
    {
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Line { get; set; }
        public string GroupingFactor { get; set; }


        [Required(ErrorMessage = "O campo Inicio é obrigatório.")]
        public string StartTimeView => StartTime.ToString("o");
        public string EndTimeView => EndTime?.ToString("o");
        /// <summary>
        /// An open frame with no EndTime is measured against the local clock at each read, so
        /// Duration keeps growing.
        /// </summary>
        public TimeSpan Duration => (EndTime ?? DateTime.Now) - StartTime;
        public string DurationView
        {
            // Hours come from TotalHours and do not roll into days: 26 h 5 min 3 s gives
            // "26:05:03".
            get { return string.Format("{0}:{1}:{2}", ((int)Duration.TotalHours).ToString("00"), Duration.Minutes.ToString("00"), Duration.Seconds.ToString("00")); }
        }
        /// <summary>
        /// Same layout as DurationView, built another way: PadLeft pads hours to two digits and the
        /// escaped colons join minutes and seconds, so 1 h 2 min 3 s gives "01:02:03".
        /// </summary>
        public string TimeSpan => ((int)Duration.TotalHours).ToString().PadLeft(2, '0') + Duration.ToString(@"\:mm\:ss");
        public AFDatabase Database { get; set; }
        public AFElementType Type { get; set; }
        public Type InstanceType { get; set; }
        public List<AttributeAF> Attributes { get; set; }
        public TemplateAF Template { get; set; }
        public bool CanUpdateTime
        {
            get
            {
                // False when there is no template or categories string, true when the configured
                // category is present, and also true if reading it throws.
                try
                {
                    if(Template?.CategoriesString != null)
                    {
                        return Template.CategoriesString.Contains(AFConfig.Config.GetAppSetting("CategoryTemplateCanUpdateTime"));
                    }                    
                    return false;
                }
                catch
                {
                    return true;
                }
            }
        }
        public Enum.Enums.EnumStatusEvent StatusEvent { get; set; }
        public IList<AFAnnotation> Annotations { get; set; }
        public AFValues Values { get; set; }
        public bool Maintenance { get; set; }
        public List<AttributeAF> MaintenanceAttributes { get; set; }
        public List<AttributeAF> OperationAttributes { get; set; }

        /// <summary>
        /// 24-hour time with a dot separator, e.g. 14:05 gives "14.05".
        /// </summary>
        public string StartHour => StartTime.ToString("HH.mm");
        public string StartTimeFormatted => StartTime.ToString("dd/MM/yyyy HH:mm:ss");
        public string EndTimeFormatted => EndTime?.ToString("dd/MM/yyyy HH:mm:ss");

        public AFValue GetValueFromAFValue(AFAttribute attribute)
        {
            // Returns the first batch value whose attribute name matches, or null if Values is
            // unset or nothing matches.
            return Values?.FirstOrDefault(x => x.Attribute?.Name == attribute?.Name);
        }
        public void GetAttributeValues(AFEventFrame evt)
        {
            // Only event frame attributes whose name appears in Attributes are read, in one batch
            // call; Attributes must be non-null.
            AFAttributeList attributesToRead = new AFAttributeList();
            foreach (var item in evt.Attributes)
		    {
                if(Attributes.Any(x => x.Name == item.Name))
                {
                    attributesToRead.Add(item);
                }                
            }
            Values = attributesToRead.GetValue();
            foreach (var attribute in Attributes)
            {
                var afAttribute = evt.Attributes[attribute.Name];
                // Branches on the portal attribute's Type, so every Attributes entry needs Type
                // set.
                if (attribute.Type.Name == "Guid")
                {
                    Guid guid;
                    // A failed parse leaves Guid.Empty, so Value is never null here.
                    Guid.TryParse(GetValueFromAFValue(afAttribute)?.ToString(), out guid);
                    attribute.Value = guid;
                    // A table lookup takes its reference from the child attribute in the reference
                    // category. A TabelaLookup or system-balance attribute uses the Guid itself as
                    // its reference.
                    if (attribute.IsTableLookup)
                    {
                        if (attribute.Value != null)
                        {
                            attribute.ValueReference = GetValuesFromAttributeReference(afAttribute.Attributes);
                        }
                    }
                    else if (attribute.TypeAttribute == Enum.Enums.TypeAttribute.TabelaLookup)
                    {
                        attribute.ValueReference = attribute.Value;
                    }
                    else if (attribute.Name.Contains(AFConfig.Config.GetAppSetting("AttributeNameSystemBalance")))
                    {
                        attribute.ValueReference = attribute.Value;
                    }
                }
                else
                {
                    // Doubles are rounded to 2 places, e.g. 3.14159 becomes 3.14.
                    if (afAttribute.Type == typeof(double))
                    {
                        // A missing or unparsable value makes TryParse yield 0, so Value becomes 0
                        // rather than null.
                        double.TryParse(GetValueFromAFValue(afAttribute)?.ToString(), out double aDouble);
                        attribute.Value = Math.Round(aDouble, 2);
                    }
                    else if (afAttribute.GetValue().IsGood)
                    {
                        // Only good-quality values are converted. On bad quality Value keeps what
                        // it held before, and a failed conversion sets it to an empty string.
                        try
                        {
                            attribute.Value = Convert.ChangeType(GetValueFromAFValue(afAttribute)?.ToString(), attribute.Type);
                        }
                        catch (Exception)
                        {
                            attribute.Value = "";
                        }
                    }
                    if (attribute.IsTableLookup)
                    {
                        if (attribute.Value != null)
                        {
                            attribute.ValueReference = GetValuesFromAttributeReference(afAttribute.Attributes);
                        }
                    }
                    else if (attribute.Type == typeof(bool))
                    {
                        // Re-reads the batch value as a case-insensitive "True" or "False";
                        // anything else, including a missing value, gives false and overwrites the
                        // conversion above.
                        if (bool.TryParse(GetValueFromAFValue(afAttribute)?.ToString(), out bool boolValue))
                        {
                            attribute.Value = boolValue;
                        }
                        else
                        {
                            attribute.Value = false;
                        }
                        if (attribute.Value != null)
                        {
                            attribute.ValueReference = attribute.Value;
                        }
                    }
                    else if (attribute.TypeAttribute == Enum.Enums.TypeAttribute.Reference)
                    {
                        // Reference attributes expose their converted value unchanged as
                        // ValueReference.
                        attribute.ValueReference = attribute.Value;
                    }
                }
            }
        }
        /// <summary>
        /// Finds the first child attribute whose categories contain "Referencia Tabela" and returns
        /// its current value converted to that attribute's type. It returns null when there is no
        /// such child or the value has bad quality.
        /// </summary>
        private object GetValuesFromAttributeReference(AFAttributes attrs)
        {
            string categoryReferenceTable = "Referencia Tabela";
            object value = null;
            AFAttribute attr = attrs.Cast<AFAttribute>().ToList().Where(x => x.CategoriesString.Contains(categoryReferenceTable)).FirstOrDefault();
            if (attr != null)
            {
                if (attr.Type.Name == "Guid")
                {
                    if (attr.GetValue().IsGood)
                    {
                        Guid.TryParse(attr.GetValue().ToString(), out Guid guid);
                        value = guid;
                        // Guid.Empty, which is also what a failed parse gives, is mapped to null
                        // so an empty lookup reads as no selection.
                        if (guid == Guid.Empty)
                        {
                            value = null;
                        }
                    }
                }
                else
                {
                    if (attr.GetValue().IsGood)
                    {
                        // A conversion failure is not caught here and propagates to the caller.
                        value = Convert.ChangeType(attr.GetValue().ToString(), attr.Type);
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Returns the last space-separated word of the last category whose name contains the
        /// configured prefix. With prefix "Ref", the category "Ref Tank" gives "Tank". It returns
        /// null when no category matches or a matching name has one word.
        /// </summary>
        private string GetReferenceAttribute(AFCategories categories)
        {
            string prefix = AFConfig.Config.GetAppSetting("CategoryAttributeReferencePrefix");
            string referenceAttribute = null;
            foreach (AFCategory item in categories)
            {
                if (item.Name.Contains(prefix))
                {
                    var words = item.Name.Split(' ');
                    if (words.Length > 1)
                    {
                        referenceAttribute = words.Last();
                    }
                }
            }
            return referenceAttribute;
        }
        /// <summary>
        /// Same scan as GetReferenceAttribute, using the column-reference prefix setting instead.
        /// </summary>
        private string GetColumnReferenceAttribute(AFCategories categories)
        {
            string prefix = AFConfig.Config.GetAppSetting("CategoryColumnReferencePrefix");
            string referenceAttribute = null;
            foreach (AFCategory item in categories)
            {
                if (item.Name.Contains(prefix))
                {
                    var words = item.Name.Split(' ');
                    if (words.Length > 1)
                    {
                        referenceAttribute = words.Last();
                    }
                }
            }
            return referenceAttribute;
        }
        /// <summary>
        /// Reads the status attribute named in configuration. If the lookup yields null,
        /// StatusEvent is left unchanged.
        /// </summary>
        public void GetStatusEvent(AFEventFrame evt)
        {
            try
            {
                string statusEventAttributeName = AFConfig.Config.GetAppSetting("AttributeNameStatusEvent");
                AFAttribute statusAttribute = evt.Attributes[statusEventAttributeName];
                if (statusAttribute != null)
                {
                    AFValue value = statusAttribute.GetValue();
                    // Empty value text means Nothing. Otherwise the integer is cast straight to
                    // the enum with no range check, so an undefined number becomes an unnamed enum
                    // value.
                    if (value.ToString() == "")
                    {
                        StatusEvent = Enum.Enums.EnumStatusEvent.Nothing;
                    }
                    else
                    {
                        StatusEvent = (Enum.Enums.EnumStatusEvent)value.ValueAsInt32();
                    }

                }
            }
            catch(Exception ex)
            {
                // Any failure in the read or cast resets the status to Nothing and logs the
                // message and stack trace.
                StatusEvent = Enum.Enums.EnumStatusEvent.Nothing;
                Log.core.log.FWLog.DoLog("Erro ao recuperar o status do Evento:\n" + ex.Message + "\n" + ex.StackTrace);
            }
            
        }
    }
}
