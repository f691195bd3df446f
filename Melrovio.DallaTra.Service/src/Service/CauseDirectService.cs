/*
 * Manages a table of direct causes whose layout comes from an XML file. Reads go through FindAll,
 * which loads every entry, hides those flagged Delete and sorts by name; the lookups build on it.
 * Each write gets the DataTable, adds or overwrites a row through CauseDirectMapper, then calls
 * CheckIn on the AF database so the change persists.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using ModelsConfig = Melrovio.DallaTra.Configuration.ModelsConfig;

namespace Melrovio.DallaTra.Service.Service
{
  public class CauseDirectService : TableService, ICauseDirectService
  {
    /// <summary>
    /// App-relative path (the ~ prefix), handed out by GetTablePath.
    /// </summary>
    string nameFileXML = "~/TabelasXML/SGP Hidrato - Causa Direta.xml";

    #region Métodos Herdados

    public override string GetTablePath()
    {
      return nameFileXML;
    }

    #endregion

    #region Métodos Privados

    private DataTable GetFilterDataTable()
    {
      return GetDataTable();
    }

    #endregion
        
    /// <summary>
    /// Entries with Delete set are dropped here, so every lookup built on FindAll treats
    /// soft-deleted entries as absent.
    /// </summary>
    public IEnumerable<CauseDirect> FindAll()
    {
      var result = GetAll<CauseDirect>().ToList();
      return result.Where(x => x.Delete == false).OrderBy(x => x.Name);
    }

    /// <summary>
    /// Searches FindAll, so a soft-deleted id returns null just like an unknown one.
    /// </summary>
    public CauseDirect GetById(Guid idCauseDirect)
    {
      return this.FindAll().Where(x => x.ID.Equals(idCauseDirect)).FirstOrDefault();
    }

    public CauseDirect GetByName(string name)
    {
      var result = this.FindAll().Where(x => x.Name.Equals(name) && x.Delete == false);
      if (result == null)
        return null;
      else
        return result.FirstOrDefault();
    }

    /// <summary>
    /// Example: renaming entry A to "X" while entry B is already named "X" returns B, but A keeping
    /// its own name finds nothing, because A's id is excluded.
    /// </summary>
    public CauseDirect GetByNameAndDifferenceId(string name, Guid id)
    {
      return GetAll<CauseDirect>().ToList().Where(x => x.Name.Equals(name) && x.ID != id && x.Delete == false).FirstOrDefault();
    }

    /// <summary>
    /// Name comparison uses string Equals, so it is exact and case-sensitive.
    /// </summary>
    public void Create(CauseDirect cause)
    {
      //INICIALIZAR O ID - O MESMO GUID PARA TODAS OS LUGARES
      cause.ID = Guid.NewGuid();

      var result = GetByName(cause.Name);
      if (result != null)
      { throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(cause.Name.ToString(), "causa")); }

      var existingById = GetById(cause.ID.Value);
      if (existingById != null)
      { throw new ExistingEntityByIdException(MessageException.ExistingEntityById(cause.Name.ToString(), "causa")); }

      var dataTable = GetDataTable();
      DataRow causeRow = dataTable.NewRow();
      SetFieldsCauseDirect(causeRow, cause);
      dataTable.Rows.Add(causeRow);

      // Row changes are written to AF only when CheckIn runs; skipping it leaves them unsaved.
      GetDatabaseAF().CheckIn();
    }

    public void Edit(CauseDirect cause)
    {
      var result = GetByNameAndDifferenceId(cause.Name, cause.ID.Value);
      if (result != null)
      { throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(cause.Name.ToString(), "causa")); }

      var dataTable = GetDataTable();

      // The three-argument GetById overload finds the existing DataRow to overwrite.
      DataRow row = GetById(dataTable, cause, GetTableXML());
      CauseDirectMapper.CauseDirectToRow(cause, GetTableXML(), row);

      GetDatabaseAF().CheckIn();
    }

    public void Delete(Guid causeId)
    {
      var dataTable = GetDataTable();
      // Soft delete: the row stays and is flagged; an unknown or already deleted id is not found.
      var cause = GetById(causeId) ?? throw new ItemNotFoundException(MessageException.NotFound(causeId, "causa", "table", GetTableName()));
      // The flag is set on the model and then mapped onto the row, so the whole row is rewritten
      // from the current values.
      cause.Delete = true;
      DataRow row = GetById(dataTable, cause, GetTableXML());

      CauseDirectMapper.CauseDirectToRow(cause, GetTableXML(), row);

      GetDatabaseAF().CheckIn();
    }

    private void SetFieldsCauseDirect(DataRow causeRow, CauseDirect cause)
    {
      ModelsConfig.TableXML tableCause = GetTableXML();
      CauseDirectMapper.CauseDirectToRow(cause, tableCause, causeRow);
    }
  }
}
