using System.Data;

namespace MIROLIX.Core.Business
{
    public class Contributor : BusinessBase
    {
        /// <summary>
        /// At most 20 contributors whose code or name contains the term, case-insensitive.
        /// </summary>
        public DataTable FindSelect2(string term)
        {
            return Query("SELECT IdContributor, ContributorCode, Name FROM corecontributor " +
                "WHERE ContributorCode ILIKE '%' || @p0 || '%' OR Name ILIKE '%' || @p0 || '%' ORDER BY Name LIMIT 20", term ?? string.Empty);
        }
    }
}
