/*
 * Fetches dashboard figures from an XML web service and turns each reply into a typed object.
 * Every public method builds a URL from the service path, a method name and a query string. The
 * query holds the report date, the dealer filters and the signed-in user's name and password.
 * CreateReader posts that query as form data through one shared HttpClient, and the reply is
 * deserialized into the matching type. The filter values are read once, in the constructor, from
 * User.Instance.DashboardFilter, and User.Instance must hold a user name and password before any
 * call. Each call blocks until the reply arrives, and any HTTP, network or XML error reaches the
 * caller as an exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace MELBETRA.PortableLibrary
{
    /// <summary>
    /// Holds one filter snapshot plus the shared client. No public method changes the broker's
    /// fields, so the methods can be called in any order and any number of times.
    /// </summary>
    public class DashboardBroker
    {
        /// <summary>
        /// Report date parts are the plain integers as text, without zero padding: month 3 and day
        /// 5 are sent as "3" and "5", not "03" and "05".
        /// </summary>
        private string filter_ReportYear;
        private string filter_ReportMonth;
        private string filter_ReportDay;
        /// <summary>
        /// Dealer group and dealership names as sent to the service. The constructor leaves an
        /// empty string here when the saved filter shows the all-groups or all-dealerships name, or
        /// when there is no saved filter.
        /// </summary>
        private string filter_DealerGroup;
        private string filter_Dealership;

        /// <summary>
        /// Base address of the service; every request path is this plus a slash and a method name.
        /// It is built from the configured root each time a broker is constructed.
        /// </summary>
        private readonly string WEB_SERVICE = string.Format("{0}/WebServices/Dashboard/DashboardService.asmx", Configuration.Settings.RootURL);

        /// <summary>
        /// One client is shared by every broker, so requests reuse its connections instead of each
        /// instance opening its own.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Takes a snapshot of the current dashboard filter. Later edits to
        /// User.Instance.DashboardFilter are not seen by an existing broker, so build a new broker
        /// after the filter changes.
        /// </summary>
        public DashboardBroker()
        {
            if (User.Instance.DashboardFilter != null)
            {
                // Only the date part of ReportDate is used; its time of day never reaches the
                // service.
                this.filter_ReportYear = User.Instance.DashboardFilter.ReportDate.Year.ToString();
                this.filter_ReportMonth = User.Instance.DashboardFilter.ReportDate.Month.ToString();
                this.filter_ReportDay = User.Instance.DashboardFilter.ReportDate.Day.ToString();
                // Replace removes the placeholder text wherever it occurs, so a name equal to it
                // becomes empty. If DealerGroup, Dealership or either Name is null, this throws
                // NullReferenceException and no broker is created.
                this.filter_DealerGroup = User.Instance.DashboardFilter.DealerGroup.Name.Replace("All Dealer Groups", "");
                this.filter_Dealership = User.Instance.DashboardFilter.Dealership.Name.Replace("All Dealerships", "");
            }
            else
            {
                // With no saved filter, the report date is today's local date and both dealer
                // fields are empty. These are the same dealer values that are sent when the
                // placeholder names are chosen.
                this.filter_ReportYear = DateTime.Now.Year.ToString();
                this.filter_ReportMonth = DateTime.Now.Month.ToString();
                this.filter_ReportDay = DateTime.Now.Day.ToString();
                this.filter_DealerGroup = string.Empty;
                this.filter_Dealership = string.Empty;
            }
        }

        /// <summary>
        /// Quick contract figures for the stored filter. The query order is ReportYear,
        /// ReportMonth, ReportDay, DealerGroupName, DealerName, UserName, Password, and every
        /// filtered method below uses this same shape.
        /// </summary>
        public ContractQuickFacts GetContractQuickFacts()
        {
            ContractQuickFacts response = new ContractQuickFacts();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetContractQuickFacts_Ver2?", WEB_SERVICE));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            // Uri.EscapeDataString turns spaces, '&' and '?' into percent codes, so Smith & Sons
            // is sent as Smith%20%26%20Sons. Without it, '&' would start a new parameter and '?'
            // would shift the split in CreateReader.
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            // UserName is null until Login has run, and EscapeDataString throws
            // ArgumentNullException on null. A call made before login therefore fails here, before
            // the try block is reached.
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ContractQuickFacts));
                using (XmlReader reader = CreateReader(requestURL))
                {
                    // Deserialize throws InvalidOperationException when the reply's root element
                    // or structure does not match the target type.
                    response = (ContractQuickFacts)xmlSerializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // Every failure, from the HTTP status check to deserialization, leaves the method
                // as an exception; no partial result is returned.
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Same request as the parameterless overload, but the given names replace the stored ones;
        /// the date still comes from the constructor's snapshot. These names are sent unchanged, so
        /// placeholder names are not stripped, and a null name throws in EscapeDataString.
        /// </summary>
        public ContractQuickFacts GetContractQuickFacts(string dealerGroup, string dealership)
        {
            ContractQuickFacts response = new ContractQuickFacts();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetContractQuickFacts_Ver2?", WEB_SERVICE));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(dealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ContractQuickFacts));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (ContractQuickFacts)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// selectedDetails is spliced into the method name, not the query, so a value X calls
        /// GetTopDealersX_Ver2. It is not escaped, so it must contain no '?', because CreateReader
        /// splits the URL at the first '?'.
        /// </summary>
        public TopDealers.NewDataSet GetTopDealers(string selectedDetails)
        {
            TopDealers.NewDataSet response = new TopDealers.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetTopDealers{1}_Ver2?", WEB_SERVICE, selectedDetails));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TopDealers.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (TopDealers.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Top product groups for the stored filter. selectedDetails picks the service method the
        /// same way as in GetTopDealers, so X gives GetTopProductGroupsX_Ver2.
        /// </summary>
        public TopProductGroups.NewDataSet GetTopProductGroups(string selectedDetails)
        {
            TopProductGroups.NewDataSet response = new TopProductGroups.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetTopProductGroups{1}_Ver2?", WEB_SERVICE, selectedDetails));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TopProductGroups.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (TopProductGroups.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Rolling trend data for the stored filter, with the same query fields and error behaviour
        /// as the quick-facts call.
        /// </summary>
        public RollingTrend.NewDataSet GetRollingTrend()
        {
            RollingTrend.NewDataSet response = new RollingTrend.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetRollingTrend_Ver2?", WEB_SERVICE));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(RollingTrend.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (RollingTrend.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Total spread data for the stored filter; the request differs from GetRollingTrend only
        /// in method name and result type.
        /// </summary>
        public TotalSpread.NewDataSet GetTotalSpread()
        {
            TotalSpread.NewDataSet response = new TotalSpread.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetTotalSpread_Ver2?", WEB_SERVICE));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TotalSpread.NewDataSet));
                using (XmlReader reader = CreateReader(requestURL))
                {
                    response = (TotalSpread.NewDataSet)xmlSerializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// One page of top dealers for the given names, from a GetPagedTopDealers method chosen by
        /// selectedDetails. pageNum is sent as given, with no range check, so 2 yields PageNum=2
        /// ahead of the date fields.
        /// </summary>
        public TopDealers.NewDataSet GetTopDealers(int pageNum, string dealerGroup, string dealership, string selectedDetails)
        {
            TopDealers.NewDataSet response = new TopDealers.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetPagedTopDealers{1}_Ver2?", WEB_SERVICE, selectedDetails));
            requestURL.Append(string.Format("PageNum={0}", pageNum));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(dealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TopDealers.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (TopDealers.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Paged top dealers that use the stored group and dealership names instead of arguments.
        /// </summary>
        public TopDealers.NewDataSet GetTopDealers(int pageNum, string selectedDetails)
        {
            TopDealers.NewDataSet response = new TopDealers.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetPagedTopDealers{1}_Ver2?", WEB_SERVICE, selectedDetails));
            requestURL.Append(string.Format("PageNum={0}", pageNum));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TopDealers.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (TopDealers.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// One page of top product groups for the given names. It follows the paged GetTopDealers
        /// rules, and the names are sent without placeholder stripping.
        /// </summary>
        public TopProductGroups.NewDataSet GetTopProductGroups(int pageNum, string dealerGroup, string dealership, string selectedDetails)
        {
            TopProductGroups.NewDataSet response = new TopProductGroups.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetPagedTopProductGroups{1}_Ver2?", WEB_SERVICE, selectedDetails));
            requestURL.Append(string.Format("PageNum={0}", pageNum));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(dealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TopProductGroups.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (TopProductGroups.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Paged top product groups that use the stored filter names.
        /// </summary>
        public TopProductGroups.NewDataSet GetTopProductGroups(int pageNum, string selectedDetails)
        {
            TopProductGroups.NewDataSet response = new TopProductGroups.NewDataSet();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetPagedTopProductGroups{1}_Ver2?", WEB_SERVICE, selectedDetails));
            requestURL.Append(string.Format("PageNum={0}", pageNum));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TopProductGroups.NewDataSet));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (TopProductGroups.NewDataSet)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Claim quick facts for the stored filter; the service method called is
        /// GetClaimQuickFacts_Ver2.
        /// </summary>
        public ClaimQuickFacts GetClaimsQuickFacts()
        {
            ClaimQuickFacts response = new ClaimQuickFacts();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetClaimQuickFacts_Ver2?", WEB_SERVICE));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(ClaimQuickFacts));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (ClaimQuickFacts)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Warranty quick facts for the stored filter, deserialized into
        /// WarrantyForeverQuickFactsRev2.
        /// </summary>
        public WarrantyForeverQuickFactsRev2 GetWarrantyForeverQuickFactsRev2()
        {
            WarrantyForeverQuickFactsRev2 response = new WarrantyForeverQuickFactsRev2();

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/GetWarrantyForeverQuickFactsRev2_Ver2?", WEB_SERVICE));
            requestURL.Append(string.Format("ReportYear={0}", this.filter_ReportYear));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportMonth={0}", this.filter_ReportMonth));
            requestURL.Append("&");
            requestURL.Append(string.Format("ReportDay={0}", this.filter_ReportDay));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerGroupName={0}", Uri.EscapeDataString(this.filter_DealerGroup)));
            requestURL.Append("&");
            requestURL.Append(string.Format("DealerName={0}", Uri.EscapeDataString(this.filter_Dealership)));
            requestURL.Append("&");
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(WarrantyForeverQuickFactsRev2));
                    using (XmlReader reader = CreateReader(requestURL))
                    {
                        response = (WarrantyForeverQuickFactsRev2)xmlSerializer.Deserialize(reader);
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Sends only UserName and Password to the Authenticate method. The reply comes back as raw
        /// inner markup text, not as a typed object.
        /// </summary>
        public string GetAuthenticationResponse()
        {
            string response = string.Empty;

            StringBuilder requestURL = new StringBuilder(string.Format("{0}/Authenticate?", WEB_SERVICE));
            requestURL.Append(string.Format("UserName={0}", Uri.EscapeDataString(User.Instance.UserName)));
            requestURL.Append("&");
            requestURL.Append(string.Format("Password={0}", Uri.EscapeDataString(User.Instance.UserPassword)));

            try
            {
                using (XmlReader reader = CreateReader(requestURL))
                {
                    // MoveToContent skips the XML declaration, comments and whitespace, so the
                    // reader sits on the root element.
                    reader.MoveToContent();
                    // ReadInnerXml returns everything between the root's tags, markup included. A
                    // root wrapping the text abc gives abc, an empty root gives an empty string,
                    // and child elements come back as tag text.
                    response = reader.ReadInnerXml();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return response;
        }

        /// <summary>
        /// Posts the request's parameters as a form, so the user's credentials go in the body and not in the URL,
        /// and reads the answer; disposing the reader closes the response.
        /// </summary>
        private static XmlReader CreateReader(StringBuilder requestURL)
        {
            // A split limit of 2 cuts only at the first '?': request[0] is the endpoint and
            // request[1] is the whole query, which becomes the form body. Every caller appends
            // '?', so request[1] always exists.
            string[] request = requestURL.ToString().Split(new[] { '?' }, 2);
            // GetAwaiter().GetResult() blocks the calling thread until the reply arrives. It
            // rethrows failures such as HttpRequestException directly, not wrapped in
            // AggregateException.
            HttpResponseMessage response = httpClient.PostAsync(request[0], new StringContent(request[1], Encoding.UTF8, "application/x-www-form-urlencoded")).GetAwaiter().GetResult();
            // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status, so an
            // error reply is never parsed as data.
            return XmlReader.Create(response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync().GetAwaiter().GetResult(), new XmlReaderSettings { CloseInput = true });
        }
    }
}
