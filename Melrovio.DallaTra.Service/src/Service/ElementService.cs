/*
 * Finds elements in the AF database returned by the inherited GetDatabaseAF, using AFElementSearch
 * with either token lists or query strings, and maps results to ElementAF models through
 * AFElementToElementAF. Five searches set cache timeout and interval to zero so each call reflects
 * current server state, while the category-under-parent and base-template searches cache for ten
 * minutes. The base-template searches first expand a template into its directly derived template
 * names and match elements against that set. SaveElementsAreaSubArea turns parent and child
 * element names into Area and SubArea records, and the line methods read and write the "Meta"
 * attribute of "Hidrato" children under a fixed root element.
 */
using Melrovio.DallaTra.Configuration;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using AFConfig = Melrovio.DallaTra.Configuration.AFConfig;

namespace Melrovio.DallaTra.Service.Service
{
    public class ElementService : BaseService, IElementService
    {
        /// <summary>
        /// Used only by SaveElementsAreaSubArea to look up and create SubArea records; Area lookups
        /// there use fresh AreaService instances instead.
        /// </summary>
        private readonly ISubAreaService _subAreaService;

        public ElementService(ISubAreaService subAreaService)
        {
            _subAreaService = subAreaService;
        }

        /// <summary>
        /// Matches elements of the given template anywhere in the database; the search label passed
        /// to AFElementSearch is only a descriptive name.
        /// </summary>
        public IEnumerable<AFElement> GetAFElementsByTemplate(string templateName)
        {
            var tokenList = new List<AFSearchToken>
            {
                new AFSearchToken(AFSearchFilter.Template, templateName, null)
            };

            var search = new AFElementSearch(base.GetDatabaseAF(), "Find EventFrames Events by Request", tokenList)
            {
                ThrowOnError = true,
                CacheTimeout = TimeSpan.FromMinutes(0),
                CacheInterval = TimeSpan.FromMinutes(0)
            };

            return search.FindElements();
        }

        /// <summary>
        /// Each request field that is null or empty adds no token, so an empty request with no
        /// parentName runs a search with no filters. The request itself must not be null because
        /// its properties are read directly.
        /// </summary>
        public IEnumerable<AFElement> GetAFElementsByRequest(RequestElements request, string parentName = null)
        {
            var tokenList = new List<AFSearchToken>();

            if (!string.IsNullOrEmpty(request.CategoryName))
            {
                tokenList.Add(new AFSearchToken(AFSearchFilter.Category, request.CategoryName, null));
            }

            if (!string.IsNullOrEmpty(request.Name))
            {
                tokenList.Add(new AFSearchToken(AFSearchFilter.Name, request.Name, null));
            }

            if (!string.IsNullOrEmpty(parentName))
            {
                // AllDescendants false with a Root token limits matches to direct children of
                // parentName.
                tokenList.Add(new AFSearchToken(AFSearchFilter.AllDescendants, bool.FalseString, null));
                tokenList.Add(new AFSearchToken(AFSearchFilter.Root, parentName, null));
            }

            if (!string.IsNullOrEmpty(request.Path))
            {
                // Unlike parentName, a request Path searches the whole subtree below it.
                tokenList.Add(new AFSearchToken(AFSearchFilter.AllDescendants, bool.TrueString, null));
                tokenList.Add(new AFSearchToken(AFSearchFilter.Root, request.Path, null));
            }

            if (!string.IsNullOrEmpty(request.TemplateName))
            {
                tokenList.Add(new AFSearchToken(AFSearchFilter.Template, request.TemplateName, null));
            }

            var search = new AFElementSearch(GetDatabaseAF(), "Find Elements by Request", tokenList)
            {
                ThrowOnError = true,
                CacheTimeout = TimeSpan.FromMinutes(0),
                CacheInterval = TimeSpan.FromMinutes(0)
            };

            return search.FindElements();
        }

        public List<ElementAF> GetElementAFsByRequest(RequestElements requestElements)
        {
            // Every match is mapped before truncation, so the full result set is read from the
            // server and converted even though at most 100 are returned.
            var listElement = GetAFElementsByRequest(requestElements).Select(x => x.AFElementToElementAF(true)).ToList();
            listElement = listElement.Take(100).ToList();
            return listElement;
        }

        public List<ElementAF> GetElementAFsByRequestAndBaseTemplate(RequestElements requestElements)
        {
            // Errors in the base-template search are swallowed there, so this returns an empty
            // list on failure as well as on no match.
            var listElement = GetAFElementsByRequestWithBaseTemplate(requestElements).Select(x => x.AFElementToElementAF(true)).ToList();
            listElement = listElement.Take(100).ToList();
            return listElement;
        }

        public ElementAF GetElementAFByID(Guid id)
        {
            return GetAFElementByID(id).AFElementToElementAF(true);
        }

        public IEnumerable<ElementAF> GetElementChildren(RequestElements request)
        {
            // A null request or null Path falls back to an empty string, which is still sent as
            // the Root token.
            var path = "";
            if (request != null && request.Path != null)
            {
                path = request.Path;
            }
            return GetAFElementChildren(path).Select(elem => elem.AFElementToElementAF(true));
        }

        public IEnumerable<AFElement> GetAFElementChildren(string pathElement)
        {
            // AllDescendants false restricts the result to the immediate children of pathElement
            // rather than the full subtree.
            var tokenList = new List<AFSearchToken>()
            {
                 new AFSearchToken(AFSearchFilter.AllDescendants, bool.FalseString, null),
                 new AFSearchToken(AFSearchFilter.Root, pathElement, null)
            };

            var search = new AFElementSearch(GetDatabaseAF(), "Find Children Elements by Request", tokenList)
            {
                ThrowOnError = true,
                CacheTimeout = TimeSpan.FromMinutes(0),
                CacheInterval = TimeSpan.FromMinutes(0)
            };

            return search.FindElements();
        }

        /// <summary>
        /// Filters on element category across the whole database, with no root restriction and
        /// caching disabled.
        /// </summary>
        public IEnumerable<AFElement> GetAFElementsByCategory(string categoryName)
        {
            var tokenList = new List<AFSearchToken>
            {
                new AFSearchToken(AFSearchFilter.ElementCategory, categoryName, null)
            };

            var search = new AFElementSearch(GetDatabaseAF(), "Find EventFrames Events by Request", tokenList)
            {
                ThrowOnError = true,
                CacheTimeout = TimeSpan.FromMinutes(0),
                CacheInterval = TimeSpan.FromMinutes(0)
            };

            return search.FindElements();
        }

        public AFElement GetAFElementByID(Guid id)
        {
            // The ID token filters on the element's Guid; FirstOrDefault yields null when no
            // element has that ID.
            var tokenList = new List<AFSearchToken> { new AFSearchToken(AFSearchFilter.ID, id.ToString(), null) };

            var search = new AFElementSearch(GetDatabaseAF(), "Find element by ID", tokenList)
            {
                ThrowOnError = true,
                CacheInterval = TimeSpan.FromMinutes(0),
                CacheTimeout = TimeSpan.FromMinutes(0)
            };

            return search.FindElements().FirstOrDefault();
        }

        /// <summary>
        /// Same category filter as the one-argument overload but scoped to the subtree under
        /// element's path and cached for ten minutes; element must be non-null because its path and
        /// name are read.
        /// </summary>
        public IEnumerable<AFElement> GetAFElementsByCategory(string categoryName, AFElement element)
        {
            var tokenList = new List<AFSearchToken>
            {
                new AFSearchToken(AFSearchFilter.Root, element.GetPath(), null),
                new AFSearchToken(AFSearchFilter.ElementCategory, categoryName, null)
            };

            var search = new AFElementSearch(base.GetDatabaseAF(), "Find EventFrames Events by Request in Parent: " + element.Name, tokenList)
            {
                ThrowOnError = true,
                CacheTimeout = TimeSpan.FromMinutes(10),
                CacheInterval = TimeSpan.FromMinutes(10)
            };

            return search.FindElements();
        }


        /// <summary>
        /// The template name comes from the "TemplateSubAreaAF" app setting. For each element of
        /// that template, its parent's name becomes the area and its own name the sub-area, and
        /// each is created only when a lookup by name finds nothing, so a repeated area or
        /// area/sub-area pair is created once. The AF database is refreshed after each creation
        /// before the next lookup.
        /// </summary>
        public void SaveElementsAreaSubArea()
        {
            var templName = AFConfig.Config.GetAppSetting("TemplateSubAreaAF");
            var lstElements = GetAFElementsByTemplate(templName);
            foreach (var item in lstElements)
            {
                var areaName = item.Parent.Name;
                var subAreaName = item.Name;
                var area = new AreaService().GetByName(areaName);
                if (area == null)
                {
                    new AreaService().Create(new Area() { Name = areaName });
                    GetDatabaseAF().Refresh();
                }
                // The area is fetched again after a possible create so that its ID is available
                // for the sub-area lookup and insert.
                area = new AreaService().GetByName(areaName);
                // The sub-area lookup is scoped to the area's ID, so the same sub-area name under
                // two different areas yields two records.
                if (_subAreaService.GetByNameArea(subAreaName, Guid.Parse(area.ID.ToString())) == null)
                {
                    _subAreaService.Create(new SubArea() { Name = subAreaName, IDArea = area.ID });
                    GetDatabaseAF().Refresh();
                }
            }
        }

        public List<AFElement> GetAFElementsByBaseTemplate(string baseTemplateName)
        {
            IEnumerable<AFElement> result = null;
            // FindDerivedTemplates with false returns only templates derived directly from the
            // base template, sorted by name and capped at 9999.
            var listTemplates = GetDatabaseAF().ElementTemplates[baseTemplateName].FindDerivedTemplates(false, AFSortField.Name, AFSortOrder.Ascending, 9999).Select(x => x.Name).ToList();
            var listTemplatesString = string.Join("; ", listTemplates.Select(x => "'" + x + "'"));
            // For derived templates "A" and "B" the query becomes "|Template:IN('A'; 'B')".
            var query = "|Template:IN(" + listTemplatesString + ")";
            // Unlike the token-based searches, ThrowOnError is not set here and only the cache
            // timeout is changed.
            using (var search = new AFElementSearch(base.GetDatabaseAF(), "TemplateSearch", query))
            {
                search.CacheTimeout = TimeSpan.FromMinutes(10);
                // Read before the search is disposed, which ends its enumeration.
                result = search.FindObjects().ToList();
            }
            return result.ToList();
        }
        /// <summary>
        /// Combines a name prefix match with the derived-template set. For Name "P1" and derived
        /// templates "T1" and "T2" the query is "Name:'P1*'|Template:IN('T1'; 'T2')"; a null Name
        /// concatenates as empty and gives "Name:'*'", which matches any name.
        /// </summary>
        public IEnumerable<AFElement> GetAFElementsByRequestWithBaseTemplate(RequestElements request)
        {
            try
            {
                IEnumerable<AFElement> result = null;
                var listTemplates = base.GetDatabaseAF().ElementTemplates[request.BaseTemplate].FindDerivedTemplates(false, AFSortField.Name, AFSortOrder.Ascending, 9999).Select(x => x.Name).ToList();
                var listTemplatesString = string.Join("; ", listTemplates.Select(x => "'" + x + "'"));

                var query = "Name:'" + request.Name + "*'";
                query = query + "|Template:IN(" + listTemplatesString + ")";

                using (var search = new AFElementSearch(base.GetDatabaseAF(), "TemplateSearch", query))
                {
                    search.ThrowOnError = true;
                    search.CacheTimeout = TimeSpan.FromMinutes(10);
                    search.CacheInterval = TimeSpan.FromMinutes(10);
                    result = search.FindElements().ToList();
                }

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return new List<AFElement>();
            }
        }

        /// <summary>
        /// Scans the direct children of the root element "Hydro - Telvatec"; each child whose
        /// ToString starts with "Linha" contributes its "Hidrato" child, mapped to ElementAF.
        /// Errors are written to the console and rethrown rather than swallowed.
        /// </summary>
        public IList<ElementAF> GetElementsLines()
        {
            try
            {
                var afdb = this.GetDatabaseAF();
                IList<ElementAF> listElement = new List<ElementAF>();
                foreach (var element in afdb.Elements["Hydro - Telvatec"].Elements)
                {
                    if (element.ToString().StartsWith("Linha"))
                    {
                        listElement.Add(element.Elements["Hidrato"].AFElementToElementAF(true));
                    }
                }
                return listElement;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// For each submitted ElementAF, the value of its "Linha" attribute selects the matching
        /// child of "Hydro - Telvatec", and that child's "Hidrato" element gets its "Meta"
        /// attribute set to the submitted "Meta" value. Each submitted entry scans all children, so
        /// work grows with entries times children.
        /// </summary>
        public void UpdateElementLines(List<ElementAF> listElementsNovo)
        {
            var afdb = this.GetDatabaseAF();
            var element = afdb.Elements["Hydro - Telvatec"];
            foreach (var elementAtual in listElementsNovo)
            {
                var valueElementAtual = elementAtual.Attributes.Where(x => x.Name == "Linha").Select(x => x.Value).FirstOrDefault();
                foreach (var elementAF in element.Elements)
                {
                    // Matches the child whose ToString equals the submitted "Linha" value, so
                    // "Linha 1" does not also match "Linha 10". A list entry with no "Linha"
                    // attribute throws a NullReferenceException here.
                    if (elementAF.ToString().Equals(valueElementAtual.ToString()))
                    {
                        // When the submitted entry has no "Meta" attribute, FirstOrDefault yields
                        // null and null is written; the second argument passes no unit of measure.
                        elementAF.Elements["Hidrato"].Attributes["Meta"].SetValue(elementAtual.Attributes.Where(x => x.Name == "Meta").Select(x => x.Value).FirstOrDefault(), null);
                        // CheckIn is called on the matched line element right after its target
                        // value is written, once per match.
                        elementAF.CheckIn();
                    }
                }
            }
        }
    }
}
