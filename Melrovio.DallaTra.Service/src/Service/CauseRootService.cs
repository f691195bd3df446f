/*
 * Manages root causes kept in an XML-backed table: it reads rows as CauseRoot objects, creates and
 * edits them, and soft-deletes them. Each read method loads every direct cause through
 * CauseDirectService and attaches the one whose ID matches IDCauseDirect; if none matches,
 * CauseDirect stays null. Create and Edit first reject a name already used by another non-deleted
 * cause. Each write changes a row of the table from GetDataTable and then calls CheckIn on
 * GetDatabaseAF().
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrovio.DallaTra.Service.Service
{
	public class CauseRootService : TableService, ICauseRootService, ITableBase<CauseRoot>
	{
		private readonly string nameFileXML = "~/TabelasXML/SGP Hidrato - Causa Raiz.xml";

		public override string GetTablePath()
		{
			return nameFileXML;
		}

		private DataTable GetFilterDataTable()
		{
			return GetDataTable();
		}

		public IEnumerable<CauseRoot> FindAll()
		{
			List<CauseRoot> causeRoots = GetAll<CauseRoot>().ToList();
			List<CauseDirect> causeDirects = new CauseDirectService().FindAll().ToList();
			foreach (CauseRoot cause in causeRoots)
			{
				// A linear search per cause, so the cost grows with roots times direct causes.
				cause.CauseDirect = causeDirects.Where(x => x.ID == cause.IDCauseDirect).FirstOrDefault();
			}
			// Rows flagged Delete are linked above but filtered out here; the rest are ordered by
			// Name.
			return from x in causeRoots
				where !x.Delete
				orderby x.Name
				select x;
		}

		public CauseRoot GetById(Guid idCause)
		{
			// Deleted rows are not filtered, so Delete can still find a row that was already
			// soft-deleted.
			List<CauseRoot> all = GetAll<CauseRoot>();
			CauseRoot causeRoot = all.Where(x => x.ID.Equals(idCause)).FirstOrDefault();
			List<CauseDirect> causeDirects = new CauseDirectService().FindAll().ToList();
			if (causeRoot != null)
			{
				causeRoot.CauseDirect = causeDirects.Where(x => x.ID == causeRoot.IDCauseDirect).FirstOrDefault();
			}
			return causeRoot;
		}

		public CauseRoot GetByName(string name)
		{
			List<CauseRoot> causeRoots = GetAll<CauseRoot>().ToList();
			List<CauseDirect> causeDirects = new CauseDirectService().FindAll().ToList();
			// Equals here is an exact, case-sensitive match, and only non-deleted causes count.
			CauseRoot causeRoot = causeRoots.Where(x => x.Name.Equals(name) && !x.Delete).FirstOrDefault();
			if (causeRoot != null)
			{
				causeRoot.CauseDirect = causeDirects.Where(x => x.ID == causeRoot.IDCauseDirect).FirstOrDefault();
			}
			return causeRoot;
		}

		public CauseRoot GetByNameAndDifferenceId(string name, Guid id)
		{
			List<CauseRoot> causeRoots = GetAll<CauseRoot>().ToList();
			List<CauseDirect> causeDirects = new CauseDirectService().FindAll().ToList();
			// Skipping the cause's own ID lets an edit keep its current name without failing the
			// uniqueness check.
			CauseRoot causeRoot = causeRoots.Where(x => x.Name.Equals(name) && x.ID != id && !x.Delete).FirstOrDefault();
			if (causeRoot != null)
			{
				causeRoot.CauseDirect = causeDirects.Where(x => x.ID == causeRoot.IDCauseDirect).FirstOrDefault();
			}
			return causeRoot;
		}

		public IEnumerable<CauseRoot> GetByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
		{
			return GetRowsByRequest(request, out totalRecords, out filterRecords).Distinct().ToList();
		}

		private IEnumerable<CauseRoot> GetRowsByRequest(SearchEvent request, out int totalRecords, out int filterRecords)
		{
			// The request's fields are not read, so both counts equal the number of non-deleted
			// causes. For example, with 5 rows of which 1 is deleted, both counts are 4.
			GetDataTable();
			List<CauseRoot> causeRoots = FindAll().ToList();
			List<CauseDirect> causeDirects = new CauseDirectService().FindAll().ToList();
			foreach (CauseRoot cause in causeRoots)
			{
				cause.CauseDirect = causeDirects.Where(x => x.ID == cause.IDCauseDirect).FirstOrDefault();
			}
			totalRecords = causeRoots.Count();
			filterRecords = causeRoots.Count();
			return causeRoots.OrderBy(x => x.Name);
		}

		public void Create(CauseRoot cause)
		{
			// The new ID is set before the checks, so the ID-collision test below looks up this
			// freshly generated value.
			cause.ID = Guid.NewGuid();
			if (GetByName(cause.Name) != null)
			{
				throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(cause.Name.ToString(), "causa"));
			}
			if (GetById(cause.ID.Value) != null)
			{
				throw new ExistingEntityByIdException(MessageException.ExistingEntityById(cause.Name.ToString(), "causa"));
			}
			DataTable dataTable = GetDataTable();
			DataRow causeRow = dataTable.NewRow();
			SetFieldsCause(causeRow, cause);
			dataTable.Rows.Add(causeRow);
			// CheckIn runs only after the row is in the table, so the new row is included in it.
			GetDatabaseAF().CheckIn();
		}

		public void Edit(CauseRoot cause)
		{
			// ID.Value throws InvalidOperationException if the cause has no ID.
			if (GetByNameAndDifferenceId(cause.Name, cause.ID.Value) != null)
			{
				throw new ExistingEntityByIdException(MessageException.ExistingEntityByName(cause.Name.ToString(), "causa"));
			}
			DataTable dataTable = GetDataTable();
			DataRow dataRow = GetById(dataTable, cause, new CauseService().GetTableXML());
			CauseRootMapper.CauseRootToRow(cause, GetTableXML(), dataRow);
			GetDatabaseAF().CheckIn();
		}

		public void Delete(Guid causeId)
		{
			DataTable dataTable = GetDataTable();
			CauseRoot cause = GetById(causeId);
			// This is a soft delete: the row stays and only its Delete flag is rewritten. An
			// unknown id makes GetById return null, so this line throws.
			cause.Delete = true;
			DataRow dataRow = GetById(dataTable, cause, new CauseService().GetTableXML());
			CauseRootMapper.CauseRootToRow(cause, GetTableXML(), dataRow);
			GetDatabaseAF().CheckIn();
		}

		private void SetFieldsCause(DataRow causeRow, CauseRoot cause)
		{
			// The CauseRoot fields are mapped into the empty row using this service's table
			// layout.
			TableXML tableXML = new CauseRootService().GetTableXML();
			CauseRootMapper.CauseRootToRow(cause, tableXML, causeRow);
		}
	}
}
