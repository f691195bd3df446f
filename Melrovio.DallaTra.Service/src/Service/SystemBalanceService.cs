using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Util;
using OSIsoft.AF.Asset;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Util = Melrovio.DallaTra.Util;
using Melrovio.DallaTra.Portal.Model.TableModel;

namespace Melrovio.DallaTra.Service.Service
{
    /// <summary>
    /// Keeps system records in a shared asset table with the same soft-delete and check-in rules as
    /// the sub-area service.
    /// </summary>
    public class SystemBalanceService : TableService
    {
        private string nameFileXML = "~/TabelasXML/SGP Hidrato -Sistema.xml";

        /// <summary>
        /// Obtém o caminho do arquivo.
        /// </summary>
        /// <returns></returns>
        public override string GetTablePath()
        {
            return nameFileXML;
        }

        /// <summary>
        /// Obtém a tabela de sistemas.
        /// </summary>
        /// <returns></returns>
        public DataTable GetFilterDataTable()
        {
            return GetDataTable();
        }

        /// <summary>
        /// Obtém todos os sistemas não removidos, ordenados pelo nome.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SystemBalance> GetSystemBalances()
        {
            var lstSystemBalance = GetAll<SystemBalance>();
            return lstSystemBalance.Where(x => !x.Delete).OrderBy(x => x.Name);
        }

        /// <summary>
        /// Obtém um sistema por id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SystemBalance GetSystemBalanceByID(Guid id)
        {
            // Unlike the name lookups, this one also returns soft-deleted records. Delete can
            // therefore flag a row that is already deleted, and Create's id check covers deleted
            // rows too.
            return GetAll<SystemBalance>().Where(x => x.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Obtém um sistema pelo nome.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public SystemBalance GetSystemBalanceByName(String name)
        {
            // Names are unique among live systems across the whole table, with no grouping by
            // area. The comparison is case-sensitive.
            return GetAll<SystemBalance>().Where(x => x.Name.Equals(name) && !x.Delete).FirstOrDefault();
        }

        /// <summary>
        /// Obtém um sistema com o nome e um outro id.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public SystemBalance GetSystemBalancesByNameAndDifferenceId(string name, Guid id)
        {
            return GetAll<SystemBalance>().Where(x => x.Name.Equals(name) && x.ID != id && !x.Delete).FirstOrDefault();
        }


        /// <summary>
        /// Obtém os sistemas distintos de acordo com a requisição.
        /// </summary>
        /// <param name="search"></param>
        /// <param name="totalRecords"></param>
        /// <param name="filterRecords"></param>
        /// <returns></returns>
        public IEnumerable<SystemBalance> GetSystemBalancesByRequest(SearchEvent search, out int totalRecords, out int filterRecords)
        {
            // Distinct relies on SystemBalance equality. If that type does not override Equals,
            // this removes only repeated references.
            return GetSystemBalancesRowsByRequest(search, out totalRecords, out filterRecords).Distinct().ToList();
        }
            /// <summary>
            /// Obtém os sistemas de acordo com a requisição.
            /// </summary>
            /// <param name="search"></param>
            /// <param name="totalRecords"></param>
            /// <param name="filterRecords"></param>
            /// <returns></returns>
            public IEnumerable<SystemBalance> GetSystemBalancesRowsByRequest(SearchEvent search, out int totalRecords, out int filterRecords)
        {
            // The search argument is not applied here, so both counts always equal the number of
            // live systems.
            var result = GetDataTable();
            var lstResult = GetSystemBalances().ToList();
            totalRecords = lstResult.Count();
            filterRecords = lstResult.Count();
            // The list is already sorted by GetSystemBalances, and this second sort keeps the same
            // order.
            return lstResult.OrderBy(x => x.Name);
        }

        /// <summary>
        /// Cria um sistema no xml.
        /// </summary>
        /// <param name="systemBalance"></param>
        public void Create(SystemBalance systemBalance)
        {
            // The new id is set on the caller's object even when the name check below rejects it.
            systemBalance.ID = Guid.NewGuid();
            if (GetSystemBalanceByName(systemBalance.Name) != null)
            {
                throw new ExistingEntityByIdException(Util.MessageException.ExistingEntityByName(systemBalance.Name.ToString(), "navio"));
            }

            if (GetSystemBalanceByID(systemBalance.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(Util.MessageException.ExistingEntityById(systemBalance.ID.ToString(), "navio"));
            }

            var systemBalanceTable = GetDataTable();

            var newRow = systemBalanceTable.NewRow();
            SetFieldsSystemBalance(newRow, systemBalance);
            systemBalanceTable.Rows.Add(newRow);
            // Nothing is saved until this check-in, which writes the pending table change to the
            // AF database.
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Edita um sistema do xml.
        /// </summary>
        /// <param name="systemBalance"></param>
        public void Edit(SystemBalance systemBalance)
        {
            // A rename to a name held by another live system is rejected. Keeping the record's own
            // name passes because its id is excluded.
            if (GetSystemBalancesByNameAndDifferenceId(systemBalance.Name, systemBalance.ID.Value) != null)
            {
                throw new ExistingEntityByIdException(Util.MessageException.ExistingEntityByName(systemBalance.Name.ToString(), "navio"));
            }
            var systemBalanceTable = GetDataTable();
            var row = GetById(systemBalanceTable, systemBalance, GetTableXML());
            SystemBalanceMapper.SystemBalanceToRow(systemBalance, GetTableXML(), row);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Remove um sistema no xml.
        /// </summary>
        /// <param name="id"></param>
        public void Delete(Guid id)
        {
            var systemBalanceTable = GetDataTable();
            var systemBalance = GetSystemBalanceByID(id);
            // A missing id makes the lookup return null, so setting the flag throws
            // NullReferenceException.
            systemBalance.Delete = true;
            var row = GetById(systemBalanceTable, systemBalance, GetTableXML());
            // The row is kept and only marked deleted, so ids of deleted systems are never reused
            // by lookups by id.
            SystemBalanceMapper.SystemBalanceToRow(systemBalance, GetTableXML(), row);
            GetDatabaseAF().CheckIn();
        }

        /// <summary>
        /// Define o SystemBalance do xml.
        /// </summary>
        /// <param name="newRow"></param>
        /// <param name="systemBalance"></param>
        public void SetFieldsSystemBalance(DataRow newRow, SystemBalance systemBalance)
        {
            var tablexml = GetTableXML();
            SystemBalanceMapper.SystemBalanceToRow(systemBalance, tablexml, newRow);
        }
    }
}
