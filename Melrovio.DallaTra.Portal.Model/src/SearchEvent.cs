/*
 * Carries an event search: a time range with an optional end, a template name, attribute filters
 * and a default flag. Paging and sorting come as a search index, a row count, a sort field and a
 * sort order.
 */
using Melrovio.DallaTra.Portal.Model;
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model
{
    public class SearchEvent
    {
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string TemplateName { get; set; }
        public List<AttributeAF> AttributeList { get; set; }
        public bool IsDefault { get; set; }
        public int SearchIndex { get; set; }
        public int Rows { get; set; }
        public string SortField { get; set; }
        public int SortOrder { get; set; }
    }
}
