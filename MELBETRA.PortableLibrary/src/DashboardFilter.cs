/*
 * Holds a dashboard selection made of a KeepUpdated flag, a report date, a dealer group and a
 * dealership, with value equality over all four and a matching hash. The parameterless constructor
 * fills in the current time, KeepUpdated true and "All" entries. The other constructors take each
 * value as given.
 */
using System;

namespace MELBETRA.PortableLibrary
{
	public class DashboardFilter
	{
		public bool KeepUpdated { get; set; }
		public DateTime ReportDate { get; set; }
		public DealerGroup DealerGroup { get; set; }
		public Dealership Dealership { get; set; }

		public DashboardFilter()
		{
			KeepUpdated = true;
			// Takes the local current time including the time of day; Equals and GetHashCode read
			// only its date part.
			ReportDate = DateTime.Now;
            DealerGroup = new DealerGroup();
            Dealership = new Dealership();
			DealerGroup.Name = "All Dealer Groups";
			Dealership.Name = "All Dealerships";
		}

		public DashboardFilter(
			bool keepUpdated, 
			DateTime reportDate, 
			DealerGroup dealerGroup, 
			Dealership dealership)
		{
			KeepUpdated = keepUpdated;
			ReportDate = reportDate;
			DealerGroup = dealerGroup;
			Dealership = dealership;
		}

		public DashboardFilter(DashboardFilter dashboardFilter) 
		{
			KeepUpdated = dashboardFilter.KeepUpdated;
			ReportDate = dashboardFilter.ReportDate;
			DealerGroup = dashboardFilter.DealerGroup;
			Dealership = dashboardFilter.Dealership;
		}

		/// <summary>
		/// Compares ReportDate by day only. The same day at different times counts as equal. A
		/// non-DashboardFilter argument is not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			DashboardFilter input = obj as DashboardFilter;

			if (input == null)
				return false;

			return ((KeepUpdated == input.KeepUpdated)
					&& (ReportDate.Date == input.ReportDate.Date)
					&& (DealerGroup.Name == input.DealerGroup.Name)
					&& (DealerGroup.ID == input.DealerGroup.ID)
					&& (Dealership.Name == input.Dealership.Name)
					&& (Dealership.ID == input.Dealership.ID));
		}

		public override int GetHashCode()
		{
			// Hashes ReportDate.Date rather than ReportDate so the hash agrees with Equals.
			// Filters dated 09:00 and 17:30 on one day build the same string and so get the same
			// hash.
			return string.Format("{0}_{1}_{2}_{3}_{4}_{5}", 
			    KeepUpdated, 
			    ReportDate.Date, 
			    DealerGroup.Name, 
			    DealerGroup.ID, 
			    Dealership.Name, 
			    Dealership.ID).GetHashCode();
		}
	}
}
