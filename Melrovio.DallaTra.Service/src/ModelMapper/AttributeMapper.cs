using Melrovio.DallaTra.Portal.Model;
using OSIsoft.AF.Asset;

namespace Melrovio.DallaTra.Service.ModelMapper
{
    public static class AttributeMapper
    {
        /// <summary>
        /// Responsável por fazer o mapeamento do atributo, retornando um AttributeAF.
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public static AttributeAF AFAttributeTemplateToAttributeAF(AFAttributeTemplate template)
        {
            return new AttributeAF(template);
        }

        /// <summary>
        /// Responsible for mapping the attribute, returning a AttributeAF.
        /// </summary>
        /// <param name="afAttribute"></param>
        /// <returns></returns>
        public static AttributeAF AFAttributeToAttributeAF(AFAttribute afAttribute)
        {
            var attribute = new AttributeAF
            {
                Name = afAttribute.Name,
                Value = afAttribute.GetValue().Value,
            };

            return attribute;
        }
    }
}
