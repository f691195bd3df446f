/*
 * Builds in-memory System.Data tables from several sources: lists of AF elements, a fixed pair of
 * boolean labels, and the system balances returned by SystemBalanceService. Each method creates a
 * new table, defines its columns, and then adds one row per source item in source order. The
 * values in every Rows.Add call are positional, so they must stay in the same order as the column
 * definitions above them.
 */
using Melrovio.DallaTra.Configuration.ModelsConfig;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using System.Data;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.CustomException;

namespace Melrovio.DallaTra.Service.Service
{
    public class DataTableService : TableService
    {
        public static DataTable CreateDataTableFromAFElement(List<AFElement> elements)
        {
            DataTable dados = new DataTable();
            dados.Columns.Add("ID", typeof(Guid));
            dados.Columns.Add("Nome", typeof(string));
            dados.Columns.Add("ID_TipoEquipamento", typeof(Guid));
            dados.Columns.Add("TipoEquipamento", typeof(string));

            foreach (AFElement equipamento in elements)
            {
                // An element without a Template gets null for both template columns because of the
                // ?. operator, so those cells hold no value.
                dados.Rows.Add(equipamento.ID, equipamento.Name, equipamento.Template?.ID, equipamento.Template?.Name);
            }
            return dados;
        }

        public static DataTable CreateDataTableFromAFElement(List<AFElement> elements, string attributeName)
        {
            DataTable dados = new DataTable();
            dados.Columns.Add("ID", typeof(Guid));
            dados.Columns.Add("Nome", typeof(string));
            // attributeName only names the third and fourth columns, and their values still come
            // from the element's Template. For example, "Area" gives the columns "ID_Area" and
            // "Area". A name that yields a duplicate column, such as "Nome", makes Columns.Add
            // throw a DuplicateNameException.
            dados.Columns.Add("ID_" + attributeName, typeof(Guid));
            dados.Columns.Add(attributeName, typeof(string));
            dados.Columns.Add("ParentID", typeof(Guid));
            dados.Columns.Add("ParentName", typeof(string));

            foreach (AFElement element in elements)
            {
                // A top-level element has no Parent, so its ParentID and ParentName are null.
                dados.Rows.Add(element.ID, element.Name, element.Template?.ID, element.Template?.Name, element.Parent?.ID, element.Parent?.Name);
            }
            return dados;
        }

        public static DataTable CreateDataTableFromBooleanAttributes()
        {
            DataTable dados = new DataTable();
            dados.Columns.Add("Value", typeof(Boolean));
            dados.Columns.Add("ValueName", typeof(string));

            // The true row comes first, so any list built from this table shows "Sim" before
            // "Não".
            dados.Rows.Add(true, "Sim");
            dados.Rows.Add(false, "Não");
            return dados;
        }

        public static DataTable CreateDataTableFromSystemBalance()
        {
            DataTable dados = new DataTable();
            dados.Columns.Add("ID", typeof(Guid));
            dados.Columns.Add("Nome", typeof(string));
            dados.Columns.Add("Deletado", typeof(bool));

            // Deleted balances are not filtered out here; each row carries the balance's Delete
            // flag in Deletado instead.
            var systemBalanceList = new SystemBalanceService().GetSystemBalances().ToList();
            foreach (var systemBalance in systemBalanceList)
            {
                dados.Rows.Add(systemBalance.ID, systemBalance.Name, systemBalance.Delete);
            }
            return dados;
        }

        public static string GetValueDataTable(DataTable dados, string id)
        {
            if (dados.Rows.Count > 0)
            {
                dados.Select("ID = " + id);
                foreach (DataRow dr in dados.Rows)
                {
                }
            }
            return "";
        }

    }
}
