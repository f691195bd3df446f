/*
 * Provides create, read, edit and soft delete for components kept as rows of an AF table whose
 * layout is given by the XML file that GetTablePath returns. Reads go through the inherited
 * GetAll. FindAll hides rows flagged Delete and sorts by Name, and the other lookups here filter
 * that list in memory. Writes get the DataTable from the base class, fill a row through
 * ComponentMapper using the table's XML layout, and then check in the AF database so the change
 * reaches the server.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using OSIsoft.AF;
using Melrovio.DallaTra.Service.ModelMapper;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;
using ModelsConfig = Melrovio.DallaTra.Configuration.ModelsConfig;

namespace Melrovio.DallaTra.Service.Service
{
    public class ComponentService : TableService, IComponentService
    {
        /// <summary>
        /// Path of the XML table description returned by GetTablePath.
        /// </summary>
        private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Componente.xml";
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        private DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        /// <summary>
        /// Materializes every row with ToList before filtering, then keeps only live components
        /// ordered by Name. The lookups below all build on this list, so they never return
        /// soft-deleted rows.
        /// </summary>
        public IEnumerable<Component> FindAll()
        {
            return this.GetAll<Component>()
                .ToList()
                .Where(x => x.Delete == false)
                .OrderBy(x => x.Name);
        }

        /// <summary>
        /// Returns null when no live component has this ID, which includes a component that was
        /// soft-deleted.
        /// </summary>
        public Component GetById(Guid idComponent)
        {
            return FindAll().Where(x => x.ID.Equals(idComponent)).FirstOrDefault();
        }

        public Component GetByName(string name)
        {
            var listaComponentes = FindAll();
            var templateService = new TemplateService();
            // COmponente dentro do template
            string baseTemplate = AFConfig.Config.GetAppSetting("BaseTemplate");
            templateService.GetByBaseTemplate(baseTemplate);

            // Exact, case-sensitive match. If names repeat, the first one in table order wins,
            // because OrderBy keeps equal names in their original order.
            var resultado = listaComponentes.Where(x => x.Name.Equals(name) && x.Delete == false);
            if (resultado == null)
                return null;
            return resultado
                .FirstOrDefault();
        }
        /// <summary>
        /// Tells whether a name is already used by some other live component, for example on
        /// rename. A match on the same ID is ignored.
        /// </summary>
        public Component GetByNameAndDifferenceId(string name, Guid id)
        {
            return FindAll()
                .Where(
                x => x.Name.Equals(name) &&
                x.ID != id &&
                x.Delete == false)
                .FirstOrDefault();
        }

        /// <summary>
        /// A new ID is assigned before any check, overwriting whatever the caller set.
        /// </summary>
        public void Create(Component component)
        {
            // Verificação de existência do component
            component.ID = Guid.NewGuid();

            // Names must be unique among live components. The comparison is case-sensitive, so
            // "Valve" and "valve" can both exist.
            if (FindAll().ToList().Any(x => x.Name == component.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(component.Name.ToString(), "Componente"));
            }

            if (this.GetById((Guid)component.ID) != null)
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityById(component.Name.ToString(), "causa"));
            }

            DataTable componentDataTable = this.GetDataTable();

            // NewRow only creates a detached row with the table's schema. The row joins the table
            // at Rows.Add, after the mapper has filled it.
            var componentRow = componentDataTable.NewRow();

            SetFieldsComponent(componentRow, component);

            componentDataTable.Rows.Add(componentRow);

            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            // CheckIn commits the pending change to the AF server. Without it the added row is not
            // saved there.
            afDatabase.CheckIn();
        }

        public void Edit(Component component)
        {
            // Same uniqueness rule as Create, but the component's own row is excluded. ID.Value
            // throws if the component has no ID.
            if (FindAll().ToList().Any(x => x.ID != component.ID.Value && x.Name == component.Name))
            {
                throw new ExistingEntityByIdException(MessageException.ExistingEntityByNameAndTypeEquip(component.Name.ToString(), "Componente"));
            }

            DataTable componentDataTable = this.GetDataTable();
            
            // Locates the existing table row for this component through the base-class lookup and
            // the table's XML layout. The mapper then overwrites that row in place.
            var componentRow = GetById(componentDataTable, component, new ComponentService().GetTableXML());

            ComponentMapper.ComponentToRow(component, GetTableXML(), componentRow);
            
            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            afDatabase.CheckIn();
        }

        /// <summary>
        /// Soft delete: the row stays and only its Delete flag is written, so FindAll and every
        /// lookup here stop returning it. The ID must belong to a live component, because GetById
        /// returns null otherwise.
        /// </summary>
        public void Delete(Guid componentId)
        {
            DataTable componentDataTable = this.GetDataTable();
            Component component = this.GetById(componentId);

            component.Delete = true;
            var componentRow = GetById(componentDataTable, component, new ComponentService().GetTableXML());

            ComponentMapper.ComponentToRow(component, GetTableXML(), componentRow);
            
            // Gravar no AF
            var afDatabase = this.GetDatabaseAF();
            afDatabase.CheckIn();
        }
        
        private void SetFieldsComponent(DataRow componentRow, Component component)
        {
            // Reads the XML layout from a new ComponentService, which points at the same file as
            // this instance.
            ModelsConfig.TableXML tablecomponentXML = new ComponentService().GetTableXML();
            ComponentMapper.ComponentToRow(component, tablecomponentXML, componentRow);
        }
    }
}
