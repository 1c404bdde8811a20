using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using VellevanX.Core.Helpers;

namespace VellevanX.Core.DataAccessServices
{
    /// <summary>The countries the site ships to and their states (tables Country and State).</summary>
    public class DALCountry
    {
        private static readonly DBHelper db = new DBHelper("default");

        /// <summary>"ISO:Name" for each country, in the site's order.</summary>
        public ArrayList GetAvailableCountries()
        {
            DataTable table = db.GetQueryDataTable("CountryList", new List<SqlParameter>());
            return new ArrayList(table.Rows.Cast<DataRow>().Select(row => (string)row["isoCode"] + ":" + (string)row["name"]).ToArray());
        }

        /// <summary>The country's state names (codes with abbreviations); just "*" for a country whose state is typed.</summary>
        public ArrayList GetAvailableStates(string isoCode, bool abbreviations)
        {
            DataTable table = db.GetQueryDataTable("StateList", new List<SqlParameter> { DBHelper.NewParameter("@countryISOCode", isoCode) });
            if (table.Rows.Count > 0 && (bool)table.Rows[0]["freeTextState"])
                return new ArrayList { "*" };
            return new ArrayList(table.Rows.Cast<DataRow>().Where(row => !(row["code"] is System.DBNull))
                .Select(row => (string)row[abbreviations ? "code" : "name"]).ToArray());
        }

        /// <summary>The result XML with a State element for each of GetAvailableStates.</summary>
        public string GetAvailableStatesXML(string isoCode, bool abbreviations)
        {
            return ReturnCodesHelper.BuildResultXML(ReturnCodes.SUCCESS, string.Concat(GetAvailableStates(isoCode, abbreviations)
                .Cast<string>().Select(state => new XElement("State", new XAttribute("name", state)).ToString())));
        }
    }
}
