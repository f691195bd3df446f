using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Portal.Model;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Linq;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Service layer to the table TypeEquipment
    /// </summary>
    public class TypeEquipmentService : BaseService
    {
        /// <summary>
        /// Find all objects in the database
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TypeEquipment> FindAll()
        {
            return GetAll().ToList().Where(x => !x.Delete).OrderBy(x => x.Name);
        }

        /// <summary>
        /// Find object by id
        /// </summary>
        /// <param name="idTypeEquipment">Id of the TypeEquipment</param>
        /// <returns></returns>
        public TypeEquipment GetById(Guid idTypeEquipment)
        {
            return GetAll().ToList().Where(x => x.ID.Equals(idTypeEquipment)).FirstOrDefault();
        }

        /// <summary>
        /// Find object by its name
        /// </summary>
        /// <param name="name">Name of the TypeEquipment</param>
        /// <returns></returns>
        public TypeEquipment GetByName(string name)
        {
            return GetAll().ToList().Where(x => x.Name.Equals(name) && !x.Delete).FirstOrDefault();
        }

        /// <summary>
        /// Get all the equipment types
        /// </summary>
        /// <returns></returns>
        private List<TypeEquipment> GetAll()
        {
            var categoryTypeEquipment = AFConfig.Config.GetAppSetting("CategoryElementTypeEquipment");

            var typeEquipments = new List<TypeEquipment>();

            var elementTemplates = GetDatabaseAF()?.ElementTemplates;
            if (elementTemplates != null && elementTemplates.Any())
            {
                foreach (AFElementTemplate template in elementTemplates)
                {
                    if (template.CategoriesString.Contains(categoryTypeEquipment))
                    {
                        var typeEquipment = new TypeEquipment()
                        {
                            ID = template.ID,
                            Name = template.Name,
                            Delete = false
                        };
                        typeEquipments.Add(typeEquipment);
                    }
                }
            }
            return typeEquipments;
        }
    }
}
