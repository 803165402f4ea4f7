/*
 * Adapts the Connect SDK company DAO to the archive-sync Company model. Each SDK company's id,
 * name and identifier are copied into a new model object, which also gets the local folder
 * information that the Classic wrapper's OpenFolder returns for that identifier. Set selects a
 * company on the connection, Get maps one company, and List maps every company the SDK returns,
 * can keep only those with a local path, and then closes the wrapper.
 */
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Connect.SDK.Client.DAO;
using ObdaLin.Connect.SDK.Client.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using PriteRix;
using PriteRix.Classes;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.DAO
{
    public class CompanyDAO : IDAO
    {
        /// <summary>
        /// Connect company DAO object
        /// </summary>
        protected ObdaLin.Connect.SDK.Client.DAO.CompanyDAO dao;

        /// <summary>
        /// Source of local folder information; Get skips the folder lookup when this is null.
        /// </summary>
        protected Classic wbClassic;

        public CompanyDAO(Connection connection, Classic wbClassic) : base(connection)
        {
            this.dao = new ObdaLin.Connect.SDK.Client.DAO.CompanyDAO(connection);
            this.wbClassic = wbClassic;
        }

        /// <summary>
        /// Set the connect company to use with the company identifier
        /// </summary>
        /// <param name="company_id"></param>
        public bool Set(int company_id)
        {
            return this.dao.Set(company_id);
        }

        /// <summary>
        /// Get the connect company by the identifier
        /// </summary>
        /// <param name="companyIdentifier"></param>
        /// <returns></returns>
        public ArchiveSync.OM.Company Get(string companyIdentifier)
        {
            ArchiveSync.OM.Company cpy = null;
            // Returns null when the SDK finds no company for the identifier, so callers such as
            // Manager.Update must check the result.
            ObdaLin.Connect.SDK.Client.OM.Company c = this.dao.Get(companyIdentifier);
            if (c != null)
            {
                cpy = new ArchiveSync.OM.Company();
                cpy.id = c.id;
                cpy.name = c.name;
                cpy.identifier = c.identifier;

                // Without a wrapper the company keeps null Informations, and Synchronizer then
                // skips that company.
                if (this.wbClassic != null)
                {
                    cpy.Informations = wbClassic.OpenFolder(cpy.identifier);
                }
            }
            return cpy;
        }

        public System.Collections.Generic.List<ArchiveSync.OM.Company> List(bool onlyWithPath = false)
        {
            System.Collections.Generic.List<ArchiveSync.OM.Company> cpys = new System.Collections.Generic.List<ArchiveSync.OM.Company>();

            System.Collections.Generic.List<ObdaLin.Connect.SDK.Client.OM.Company> companies = this.dao.List("", "name", "");
            if (companies != null)
            {
                for (int i = 0; i < companies.Count; i++)
                {
                    ObdaLin.Connect.SDK.Client.OM.Company c = companies[i];
                    ArchiveSync.OM.Company cpy = new ArchiveSync.OM.Company();
                    cpy.id = c.id;
                    cpy.name = c.name;
                    cpy.identifier = c.identifier;
                    cpy.Informations = this.wbClassic.OpenFolder(cpy.identifier);

                    // With onlyWithPath false every company is kept; with true, a company whose
                    // folder lookup gave null or an empty Path is dropped.
                    if (!onlyWithPath || (cpy.Informations != null && !string.IsNullOrEmpty(cpy.Informations.Path)))
                    {
                        cpys.Add(cpy);
                    }
                }
                // The wrapper is closed once, after all OpenFolder calls, and only when the SDK
                // returned a list.
                this.wbClassic.Close();
            }

            return cpys;
        }
    }
}
