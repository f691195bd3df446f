using DocumentFormat.OpenXml.Wordprocessing;
using Melrovio.DallaTra.Configuration.AFConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Log.core.log;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Util.Extensions;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Define métodos para manipulação de atributos do PI AF
    /// </summary>
    public class AttributeService : BaseService, IAttributeService
    {
        private readonly IElementService _elementService;

        public AttributeService(IElementService elementService)
        {
            _elementService = elementService;
        }

        /// <summary>
        /// Recupera o AFAttribute de um EventFrame baseado no nome dele
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public AFAttribute GetAttributeEventFrame(AFEventFrame eventFrame, string attributeName)
        {
            AFAttribute att = eventFrame.Attributes[attributeName];
            if (att == null)
            {
                FWLog.DoLog(LogLevel.INFO, MessageException.NotFound(attributeName, "atributo", "EventFrame", eventFrame.ID));
            }
            return att;
        }

        /// <summary>
        /// Recupera o AFAttributeAF de um EventFrame baseado no nome dele 
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        /// <exception cref="NotFoundException"></exception>
        public AttributeAF GetAttributeAFEventFrame(AFEventFrame eventFrame, string attributeName)
        {
            AFAttribute att = eventFrame.Attributes[attributeName];
            if (att == null)
            {
                FWLog.DoLog(LogLevel.INFO, MessageException.NotFound(attributeName, "atributo", "EventFrame", eventFrame.ID));
                throw new NotFoundException(MessageException.NotFound(attributeName, "atributo", "EventFrame", eventFrame.ID));
            }

            // A null value becomes "", and the same text fills both Value and ValueReference.
            var attrValueString = att.GetValue().ToString().Coalesce("");

            return new AttributeAF
            {
                Name = att.Name,
                CategoriesString = att.CategoriesString,
                Value = attrValueString,
                ValueReference = attrValueString
            };
        }

        /// <summary>
        /// Recupera o valor do attributo de um eventframe
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="value"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        /// <exception cref="NotFoundException"></exception>
        public AFValue GetAttributeValueEventFrame(AFEventFrame eventFrame, object value, string attributeName)
        {
            AFAttribute att = eventFrame.Attributes[attributeName];
            if (att == null)
            {
                throw new NotFoundException(MessageException.NotFound(attributeName, "atributo", "EventFrame", eventFrame.ID));
            }
            // The value is stamped at the event's start time. GetAttributeValueEventFrameEnd uses
            // EndTime instead and does not check for a missing attribute.
            return new AFValue(att, value, eventFrame.StartTime);
        }

        /// <summary>
        /// Recupera o valor do atributo final de um attribute
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="value"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public AFValue GetAttributeValueEventFrameEnd(AFEventFrame eventFrame, object value, string attributeName)
        {
            AFAttribute att = eventFrame.Attributes[attributeName];
            return new AFValue(att, value, eventFrame.EndTime);
        }

        /// <summary>
        /// Atualiza valor de um atributo do elemento principal referenciado por um eventframe pelo seu nome
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="value"></param>
        /// <param name="attributeName"></param>
        /// <param name="startTime"></param>
        public void SetAttributeValueEventFramePrimaryElement(AFEventFrame eventFrame, object value, string attributeName, AFTime startTime)
        {
            // PrimaryReferencedElement and the attribute lookup are not null-checked. A missing
            // attribute makes the write throw, and the catch block logs it by the name asked for.
            AFAttribute att = eventFrame.PrimaryReferencedElement.Attributes[attributeName];

            try
            {
                // Writes to the primary referenced element at the given time, replacing any value
                // there without buffering. Failures are logged as warnings and not rethrown.
                att.Data.UpdateValue(
                   new AFValue(att, value, startTime),
                   AFUpdateOption.Replace, AFBufferOption.DoNotBuffer
               );
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, "Não foi possível escrever o valor " + value.ToString() + " no attributo " + attributeName + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Atualiza o valor de um atributo
        /// </summary>
        /// <param name="attr"></param>
        /// <param name="value"></param>
        public void SetAttributeValue(AFAttribute attr, object value)
        {
            try
            {
                // A null attribute is reported through the NotFoundException catch, so callers
                // never see an exception from this method.
                if (attr == null)
                {
                    throw new NotFoundException("Attributo não encontrado");
                }

                if (value is AFFile)
                {
                    // Files go through the AFFile overload with a null status; other values are
                    // written as a plain AFValue with no timestamp.
                    attr.SetValue((AFFile)value, null);
                }
                else
                {
                    attr.SetValue(new AFValue(value));
                }
            }
            catch (NotFoundException exception)
            {
                FWLog.DoLog(LogLevel.INFO, "Erro ao inserir valor no atributo:" + exception.Message + "\n " + exception.StackTrace);
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.INFO, "Erro ao inserir valor no atributo " + attr.Name + " :" + ex.Message + "\n " + ex.StackTrace);
            }

        }

        public void SetAttributeValueEventFrame(AFEventFrame eventFrame, object value, string attributeName, AFTime startTime)
        {
            // A missing attribute is skipped silently; write errors are logged as warnings.
            AFAttribute att = eventFrame.Attributes[attributeName];

            try
            {
                if (att != null)
                {
                    att.SetValue(new AFValue(att, value, startTime));
                }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, "Não foi possível escrever o valor " + value.ToString() + " no attributo " + att.Name + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Atualiza os valores no pisystem dos EventFrames passados
        /// </summary>
        /// <param name="newValuesStop">Valores a serem atualizados</param>
        public void UpdateValuesEventFrames(AFValues newValuesStop)
        {
            // Only logs lock and permission state once per distinct owning event before the write.
            // The cast assumes every value's attribute belongs to an AFEventFrame; any other owner
            // throws InvalidCastException.
            newValuesStop.Where(x => x.Attribute != null)
                .Select(x => x.Attribute.Element)
                .Distinct()
                .ToList().ForEach(element =>
                {
                    var eventFrame = (AFEventFrame)element;
                    FWLog.DoLog(LogLevel.DEBUG,
                        $"Try Update Values eventframe {eventFrame} Lock:{eventFrame.IsLocked} CanWrite:{eventFrame.Security.CanWrite} " +
                        $"CanWriteData:{eventFrame.Security.CanWriteData} User:{eventFrame.PISystem.CurrentUserIdentityString}");
                });

            UpdateValuesAttribute(newValuesStop);
        }

        /// <summary>
        /// Atualiza os valores (AFValues) do pisystem
        /// </summary>
        /// <param name="newValuesStop"></param>
        public void UpdateValuesAttribute(AFValues newValuesStop)
        {
            // Bulk write that replaces existing values without buffering. Failures are returned as
            // AFErrors and only logged, so this method never throws for per-value errors.
            LogErrorUpdateValues(AFListData.UpdateValues(newValuesStop, AFUpdateOption.Replace, AFBufferOption.DoNotBuffer));
        }
        
        public void LogErrorUpdateValues(AFErrors<AFValue> errors)
        {
            // Each of the three error maps is logged separately as "key: error" pairs joined by ";
            // ". Nothing is logged when the update returned null or had no errors.
            if (errors != null && errors.HasErrors)
            {
                if (errors.Errors != null && errors.Errors.Count > 0)
                {
                    FWLog.DoLog(LogLevel.INFO, string.Join("; ", errors.Errors.Select(item => $"Error AFValue '{item.Key}': {item.Value}")));
                }

                if (errors.PIServerErrors != null && errors.PIServerErrors.Count > 0)
                {
                    FWLog.DoLog(LogLevel.INFO, string.Join("; ", errors.PIServerErrors.Select(item => $"Error AFValue '{item.Key}': {item.Value}")));
                }

                if (errors.PISystemErrors != null && errors.PISystemErrors.Count > 0)
                {
                    FWLog.DoLog(LogLevel.INFO, string.Join("; ", errors.PISystemErrors.Select(item => $"Error AFValue '{item.Key}': {item.Value}")));
                }
            }
        }

        /// <summary>
        /// Coloca um arquivo em um tipo AFFile e atualiza o valor em um attributo upload PISystem
        /// </summary>
        /// <param name="path">caminho onde encontra-se o arquivo</param>
        /// <param name="attribute">Attributo upload PISystem onde o arquivo será inserido</param>
        public void SetValueFileToAttribute(string path, AFAttribute attribute)
        {
            // The file is read from the path and written at the current local time. Unlike the
            // AFFile overload, this write may be buffered.
            AFFile fileToUpload = new AFFile();
            fileToUpload.Upload(path);
            AFValue fileValue = new AFValue()
            {
                Timestamp = new AFTime(DateTime.Now),
                Value = fileToUpload,
                Attribute = attribute
            };
            attribute.Data.UpdateValue(fileValue, AFUpdateOption.Replace, AFBufferOption.BufferIfPossible);
        }

        /// <summary>
        /// Atualiza o um valor AFFile em um attributo upload PISystem
        /// </summary>
        /// <param name="file"></param>
        /// <param name="attribute"></param>
        public void SetValueFileToAttribute(AFFile file, AFAttribute attribute)
        {
            AFValue fileValue = new AFValue()
            {
                Timestamp = new AFTime(DateTime.Now),
                Value = file,
                Attribute = attribute
            };
            attribute.Data.UpdateValue(fileValue, AFUpdateOption.Replace, AFBufferOption.DoNotBuffer);
        }

        /// <summary>
        /// Recupera um atributo de um evento
        /// </summary>
        /// <param name="eventFrame">Evento que contém o atributo</param>
        /// <param name="attributeAF">Atributo que será recuperado</param>
        /// <param name="attributeID"></param>
        /// <returns></returns>
        public AFValue GetAttributeValueEvent(AFEventFrame eventFrame, AttributeAF attributeAF, Guid attributeID)
        {
            AFAttribute att = eventFrame.Attributes[attributeID];

            if (att == null)
            {
                // An unknown attribute yields an empty AFValue with no Attribute;
                // UpdateValuesEventFrames filters these out when logging, but they are still
                // passed to the bulk update.
                return new AFValue();
            }

            // Same Table Lookup rule as the scheduler overload: the reference child receives
            // ValueReference, while other attributes receive Value. If no reference child exists,
            // the lookup attribute itself gets Value.
            if (att.DataReference?.Name == "Table Lookup")
            {
                var referenceTableAttributes = att.Attributes.Cast<AFAttribute>().Where(x => x.CategoriesString.Contains("Referencia Tabela")).ToList();
                if (referenceTableAttributes.Any())
                {
                    return new AFValue(referenceTableAttributes.First(), attributeAF.ValueReference, eventFrame.StartTime);
                }
            }

            return new AFValue(att, attributeAF.Value, eventFrame.StartTime);
        }

        public AFValue GetAttributeValueEvent(AFEventFrame eventFrame, AttributeAF attributeAF)
        {
            AFAttribute att = eventFrame.Attributes[attributeAF.Name];

            if (att == null)
            {
                return new AFValue();
            }

            if (att.DataReference?.Name == "Table Lookup")
            {
                var referenceTableAttributes = att.Attributes.Cast<AFAttribute>().Where(x => x.CategoriesString.Contains("Referencia Tabela")).ToList();
                if (referenceTableAttributes.Any())
                {
                    return new AFValue(referenceTableAttributes.First(), attributeAF.ValueReference, eventFrame.StartTime);
                }
            }

            return new AFValue(att, attributeAF.Value, eventFrame.StartTime);
        }

        

        public AFValue GetAttributeValueEventScheduler(AFEventFrame eventFrame, AFEventFrame oldEventFrame, AttributeAF attributeAF)
        {

            AFAttribute att = eventFrame.Attributes[attributeAF.Name];
            AFAttribute oldAtt = oldEventFrame.Attributes[attributeAF.Name];

            if (att == null)
            {
                return new AFValue();
            }

            // For "Table Lookup" attributes the value is written to the first child attribute in
            // category "Referencia Tabela", not to the lookup attribute itself. When the old event
            // has such a child, its stored value is parsed as a Guid and copied, so a non-Guid
            // value throws FormatException here. An old event without the attribute has no such
            // child.
            if (att.DataReference?.Name == "Table Lookup")
            {
                /* Recupera o valor antigo dos atributos*/
                var oldReferenceTableAttributes = oldAtt?.Attributes.Cast<AFAttribute>().Where(x => x.CategoriesString.Contains("Referencia Tabela")).ToList() ?? new List<AFAttribute>();

                /* Recupera o valor novo dos atributos*/
                var referenceTableAttributes = att.Attributes.Cast<AFAttribute>().Where(x => x.CategoriesString.Contains("Referencia Tabela")).ToList();

                if (referenceTableAttributes.Any())
                {
                    if (oldReferenceTableAttributes.Count > 0)
                    {
                        Guid attributeValueGuid = Guid.Parse(oldReferenceTableAttributes.First().GetValue().Value.ToString());
                        return new AFValue(referenceTableAttributes.First(), attributeValueGuid, eventFrame.StartTime);
                    }
                    else
                    {
                        return new AFValue(referenceTableAttributes.First(), attributeAF.ValueReference, eventFrame.StartTime);
                    }
                }
            }

            // The sequential ID attribute keeps the value already stored on the new event instead
            // of the value sent in attributeAF, so scheduling never overwrites it.
            if (attributeAF.Name.Equals(AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")))
            {
                AFAttribute sequentialIdAttribute = eventFrame.Attributes[AFConfig.Config.GetAppSetting("AttributeSequecialIDEventFrame")];
                return new AFValue(att, sequentialIdAttribute.GetValue().Value, eventFrame.StartTime);
            }

            return new AFValue(att, attributeAF.Value, eventFrame.StartTime);
        }

        public string GetAFAttributeNameFromID(AttributeAF attributeAF, AFEventFrame afEventFrame)
        {
            try
            {
                // An unknown ID raises an exception from the null result; the catch logs it and
                // falls back to the name in attributeAF.
                return afEventFrame.Attributes[attributeAF.ID].Name;
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, "Attributo ID" + attributeAF + " não encontrado no evento " + afEventFrame.Name + "\n" + ex.Message);
                return attributeAF.Name;
            }
        }

        /// <summary>
        /// Recupera os valores de atributos para remoção de eventos
        /// </summary>
        /// <param name="eventFrameStop"></param>
        /// <returns></returns>
        public AFValues GetValuesForDeleteEventFrame(AFEventFrame eventFrameStop)
        {
            AFValues values = new AFValues();
            string nameAttributeDeleteEvent = AFConfig.Config.GetAppSetting("AttributeDelete");
            // Deletion is expressed as writing true to the configured delete attribute at the
            // event's start time; a missing attribute throws NotFoundException.
            values.Add(GetAttributeValueEventFrame(eventFrameStop, true, nameAttributeDeleteEvent));

            return values;
        }

        /// <summary>
        /// Recupera os valores de atributos de edição de eventos
        /// </summary>
        /// <param name="aFeventFrame"></param>
        /// <param name="attributes"></param>
        /// <param name="findByName"></param>
        /// <returns></returns>
        public AFValues GetValuesForAttributesUpdatesEventBase(AFEventFrame aFeventFrame, List<AttributeAF> attributes, bool findByName = false)
        {
            AFValues values = new AFValues();
            if (attributes != null)
            {
                if (findByName)
                {
                    foreach (AttributeAF attribute in attributes)
                    {
                        values.Add(GetAttributeValueEvent(aFeventFrame, attribute));
                    }
                }
                else
                {
                    foreach (AttributeAF attribute in attributes)
                    {
                        values.Add(GetAttributeValueEvent(aFeventFrame, attribute, attribute.ID));
                    }
                }
            }
            return values;
        }

        public AFValues GetValuesForAttributesUpdatesEventBaseScheduler(AFEventFrame aFeventFrame, AFEventFrame oldAFeventFrame, List<AttributeAF> attributes)
        {
            AFValues values = new AFValues();
            if (attributes != null)
            {
                foreach (AttributeAF attribute in attributes)
                {
                    values.Add(GetAttributeValueEventScheduler(aFeventFrame, oldAFeventFrame, attribute));
                }
            }
            return values;
        }

        /// <summary>
        /// Recupera todos os attribtos de todos os templates carregados no Af.
        /// Atributos utilizados para configuração/referência de eventos
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AttributeAF> GetAttributesFromTemplatesAvailable()
        {
            List<AttributeAF> attributeAFs = new List<AttributeAF>();

            TemplateService templateService = new TemplateService();
            var afTemplates = templateService.GetEventFrameTemplates();
            var templateElementsReferece = AFConfig.Config.GetAppSetting("CategoryElementsReference");

            if (afTemplates.Any())
            {
                foreach (var templateAF in afTemplates)
                {
                    // Distinct works on template references, so attributes with the same name from
                    // different templates are all kept.
                    attributeAFs.AddRange(templateAF.TemplateAttributes.Distinct().Select(x => new AttributeAF(x)));
                }
            }
            attributeAFs = ConfigureAttributes(attributeAFs);
            return attributeAFs;
        }

        /// <summary>
        /// Recupera uma lista de atributos habilitados na categoria de filtro configurada do template configurado
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AttributeAF> GetAttributesAvailableToFilter()
        {
            List<AttributeAF> attributeAFs = new List<AttributeAF>();
            var dataBase = GetDatabaseAF();

            var templateCategory = dataBase.ElementCategories[AFConfig.Config.GetAppSetting("CategoryTemplateAvailable")];
            var attributeCategory = dataBase.AttributeCategories[AFConfig.Config.GetAppSetting("CategoryAttributeAvailableFilterEvents")];
            var templateElementsReferece = AFConfig.Config.GetAppSetting("CategoryElementsReference");
            var nomeTemplate = AFConfig.Config.GetAppSetting("NameTemplate");

            foreach (AFAttributeTemplate item in dataBase.ElementTemplates[nomeTemplate].AttributeTemplates)
            {
                // Selects templates whose category string contains the configured category's text.
                // This is a substring match, so a category whose name contains another category's
                // name also matches.
                if (item.CategoriesString.Contains(attributeCategory.ToString()))
                {
                    attributeAFs.Add(new AttributeAF(item));
                }
            }
            attributeAFs = ConfigureAttributes(attributeAFs);

            // OrderAttributeFilter is a comma-separated list of attribute names; it is split
            // as-is, without trimming spaces.
            List<string> listNameAttributes = AFConfig.Config.GetAppSetting("OrderAttributeFilter").Split(',').ToList();
            //Organiza na lista como esta como no item OrderAttributeFilter do web.config
            attributeAFs = OrderByNameList(attributeAFs.Distinct().ToList(), listNameAttributes);

            return attributeAFs;

        }

        /// <summary>
        /// Organiza uma lista de atributos de acordo como foi passado por parametro. Se não tiver o atributo na lista de ordenação, eles ficão
        /// no final da lista.
        /// </summary>
        /// <param name="attributeAFs"></param>
        /// <param name="listNameAttributes"></param>
        /// <returns></returns>
        public List<AttributeAF> OrderByNameList(List<AttributeAF> attributeAFs, List<string> listNameAttributes)
        {
            // Attributes named in listNameAttributes come first in that order, matched without
            // case. Names not found are skipped, and the remaining attributes keep their incoming
            // order at the end. The input list is modified, since matched items are removed from
            // it.
            List<AttributeAF> attributeAFOrder = new List<AttributeAF>();

            foreach (string nameAttribute in listNameAttributes)
            {
                // Only the first match per name is taken, so a duplicated name in the order list
                // adds the attribute once.
                AttributeAF attribute = attributeAFs.Where(x => x.Name.EqualsIgnore(nameAttribute)).FirstOrDefault();
                if (attribute != null)
                {
                    attributeAFOrder.Add(attribute);
                    attributeAFs.Remove(attribute);
                }
            }

            if (attributeAFs.Count > 0)
            {
                foreach (AttributeAF att in attributeAFs)
                {
                    attributeAFOrder.Add(att);
                }
            }

            return attributeAFOrder;
        }

        /// <summary>
        /// Recupera o atributo env identifica na categoria atribuida
        /// </summary>
        /// <returns></returns>
        public AttributeAF GetAttributeSystem()
        {
            var categoryName = AFConfig.Config.GetAppSetting("CategoryAttributeSystem");

            return GetAFAttributesByCategory(categoryName).FirstOrDefault();
        }

        /// <summary>
        /// Recupera uma lista de atributos com uma categoria espeçífica
        /// </summary>
        public List<AttributeAF> GetAttributesAvailableToCreateEvents()
        {
            var categoryName = AFConfig.Config.GetAppSetting("CategoryAttributeAvailableCreateEvent");

            return GetAFAttributesByCategory(categoryName);
        }

        public List<AttributeAF> GetAttributesForPointInitial()
        {
            var categoryName = AFConfig.Config.GetAppSetting("CategoryAtributeAvailablePoint");

            return GetAFAttributesByCategory(categoryName);
        }

        /// <summary>
        /// Recupera uma lista de attributos com a categoria pasada por parametro dentro do template
        /// Obs. Tem que ser adaptado para trazer atributos de outro template caso seja necessario
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public List<AttributeAF> GetAFAttributesByCategory(string categoryName)
        {
            var searchCategory = new SearchAttributes { CategoryName = categoryName };

            List<AttributeAF> attributeAFs = new List<AttributeAF>();
            List<AttributeTemplateAF> attributeTemplates = new List<AttributeTemplateAF>();

            TemplateService templateService = new TemplateService();
            var nomeTemplate = AFConfig.Config.GetAppSetting("NameTemplate");
            // Only insertable event templates whose name equals NameTemplate are read; categories
            // are matched by substring.
            var templateAFs = templateService.GetEventFrameTemplatesForInsert().
                Where(x => x.Name == nomeTemplate).ToList();
            var templateElementsReferece = AFConfig.Config.GetAppSetting("CategoryElementsReference");

            foreach (var templateAF in templateAFs)
            {
                attributeTemplates.AddRange(templateAF.TemplateAttributes.Where(x => x.CategoriesString.Contains(categoryName)));
            }

            foreach (var attributeTemplateAF in attributeTemplates)
            {
                attributeAFs.Add(new AttributeAF(attributeTemplateAF));
            }

            attributeAFs = ConfigureAttributes(attributeAFs);

            return attributeAFs;
        }

        /// <summary>
        /// Configura atributos de acordo com suas características. Caso seja boolean ou enumerationvalue, recupera as opções para valores booleanos.
        /// </summary>
        /// <param name="attributeAFs"></param>
        public List<AttributeAF> ConfigureAttributes(List<AttributeAF> attributeAFs)
        {
            foreach (var attributeAF in attributeAFs)
            {
                //SETA O EXIBIÇÃO PARA OS VALORES BOOL QUE O PI RECONHECE COMO ENUM
                SetOptionsTableAttribute(attributeAF);
                if (attributeAF.CategoriesString.Contains(AFConfig.Config.GetAppSetting("CategoryAttributeChildAttributePrefix")))
                {
                    string attributeName = RemoveCategoryPrefix(attributeAF.CategoriesString,
                        AFConfig.Config.GetAppSetting("CategoryAttributeChildAttributePrefix"));
                    
                    attributeAF.AttributeChildName = attributeName;
                }
            }
            // Hidden attributes are dropped only after options have been set for every item, and
            // the result is a new list sorted by Description, so callers must use the returned
            // list, not the one passed in.
            attributeAFs = attributeAFs.Where(x => x.IsHidden == false).OrderBy(x => x.Description).ToList();
            return attributeAFs;
        }

        /// <summary>
        /// Seta um DataTable com opções do valor do tipo AFEnumerationValue ou boolean
        /// </summary>
        /// <param name="attributeAF"></param>
        public void SetOptionsTableAttribute(AttributeAF attributeAF)
        {
            // Booleans and enumerations share the same boolean options table. The checks run in
            // this order and the first match wins.
            if (attributeAF.Type == typeof(Boolean) || attributeAF.TypeName == "AFEnumerationValue")
            {
                attributeAF.OptionsTable = DataTableService.CreateDataTableFromBooleanAttributes();
                return;
            }
            else if (attributeAF.Name == AFConfig.Config.GetAppSetting("AttributeNameSystemBalance"))
            {
                attributeAF.OptionsTable = DataTableService.CreateDataTableFromSystemBalance();
                return;
            }
            else if (attributeAF.Name == AFConfig.Config.GetAppSetting("CategoryElementsReference"))
            {
                var elementMotorsTree = AFConfig.Config.GetAppSetting("CategoryElementsReference");
                var motorsAFElements = _elementService.GetAFElementsByTemplate(elementMotorsTree).ToList();

                attributeAF.OptionsTable = DataTableService.CreateDataTableFromAFElement(motorsAFElements.Where(x =>
                {
                    return x.Name.Contains(elementMotorsTree);
                }).ToList()); return;
            }
            else if (attributeAF.Name == AFConfig.Config.GetAppSetting("CategoryElementEquipmentId"))
            {
                var elementMotorsTree = AFConfig.Config.GetAppSetting("CategoryElementsReference");
                var motorsAFElements = _elementService.GetAFElementsByTemplate(elementMotorsTree).ToList();

                attributeAF.OptionsTable = DataTableService.CreateDataTableFromAFElement(motorsAFElements.Where(x =>
                {
                    return x.Name.Contains(elementMotorsTree);
                }).ToList());
                return;
            }
        }

        /// <summary>
        /// Remove o prefixo de uma categoria
        /// </summary>
        /// <param name="attributeCategories"></param>
        /// <param name="categoryPrefix"></param>
        /// <returns></returns>
        private string RemoveCategoryPrefix(string attributeCategories, string categoryPrefix)
        {
            // Categories are split on ';'. If no category holds the prefix,
            // categoryElementAttribute is null and the next line throws; ConfigureAttributes only
            // calls this after checking that the whole string contains the prefix.
            var listCategories = attributeCategories.Split(';');
            var categoryElementAttribute = listCategories.Where(x => x.Contains(categoryPrefix)).FirstOrDefault();
            return categoryElementAttribute.Split(new[] { categoryPrefix }, StringSplitOptions.RemoveEmptyEntries).Last().Trim();
        }

        /// <summary>
        /// Remove o prefixo de categoria de elemento
        /// </summary>
        /// <param name="categoryPrefix"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public string RemovePrefixCategoryElements(string categoryPrefix, string category)
        {
            // categoryPrefix is used as a regular expression pattern, so characters like '.' or
            // '(' in it act as regex syntax.
            return Regex.Replace(category, categoryPrefix, string.Empty).Trim();
        }

        /// <summary>
        /// Busca atributos na lista passada por parametro
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="nameAttribute"></param>
        /// <returns></returns>
        public DataTable GetDataTableAttribute(List<AttributeAF> attributes, string nameAttribute)
        {
            var attribute = attributes.Where(x => x.Name == nameAttribute).FirstOrDefault();

            return attribute?.OptionsTable;
        }

        /// <summary>
        /// Recupera um valor de um evento casdo o path do atributo seja enviado.
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="nameAttribute"></param>
        /// <returns></returns>
        public AFAttribute GetAttributeByEventFrame(AFEventFrame eventFrame, string nameAttribute)
        {
            return eventFrame.Attributes[nameAttribute];
        }

        /// <summary>
        /// Inseri valor em um attributo na referência
        /// </summary>
        /// <param name="eventFrame"></param>
        /// <param name="value"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeChild"></param>
        /// <param name="startTime"></param>
        public void SetAttributeValueEventFrame(AFEventFrame eventFrame, object value, string attributeName, string attributeChild, AFTime startTime)
        {
            // The parent attribute is not null-checked, so an unknown attributeName throws before
            // the try block. Only a missing child is skipped.
            AFAttribute att = eventFrame.Attributes[attributeName].Attributes[attributeChild];

            try
            {
                if (att != null)
                {
                    att.SetValue(new AFValue(att, value, startTime));
                }
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, "Não foi possível escrever o valor " + value.ToString() + " no attributo " + att.Name + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Retorna o nome de um atributo do eventframe a partir do nome dele      
        /// </summary>
        /// <param name="attributeAF"></param>
        /// <param name="afEventFrame"></param>
        /// <returns>Nome do atributo no eventframe</returns>
        public string GetAFAttributeNameFromName(AttributeAF attributeAF, AFEventFrame afEventFrame)
        {
            try
            {
                // Same fallback as GetAFAttributeNameFromID: a missing attribute returns
                // attributeAF.Name.
                return afEventFrame.Attributes[attributeAF.Name].Name;
            }
            catch (Exception ex)
            {
                FWLog.DoLog(LogLevel.WARNING, "Attributo Name" + attributeAF +  " não encontrado no evento " + afEventFrame.Name +  "\n" + ex.Message);
                return attributeAF.Name;
            }
        }
    }
}
