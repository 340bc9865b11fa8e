/*
 * Holds the dealer group and dealership chosen for a claims view. It starts from "All Dealer
 * Groups" and "All Dealerships" entries, and compares as equal on their names and IDs.
 */
namespace MELBETRA.PortableLibrary
{
	public class ClaimsDesktopFilter
	{

		public DealerGroup DealerGroup
		{
			get;
			set;
		}

		public Dealership Dealership
		{
			get;
			set;
		}

		public ClaimsDesktopFilter()
		{
            DealerGroup = new DealerGroup();
            Dealership = new Dealership();
			DealerGroup.Name = "All Dealer Groups";
			Dealership.Name = "All Dealerships";
		}

		/// <summary>
		/// Takes the other filter's DealerGroup and Dealership values as they are and sets no
		/// names.
		/// </summary>
		public ClaimsDesktopFilter(ClaimsDesktopFilter claimsDesktopFilter)
		{
			DealerGroup = claimsDesktopFilter.DealerGroup;
			Dealership = claimsDesktopFilter.Dealership;
		}

		/// <summary>
		/// Matches on both name and ID for group and dealership. An argument of another type is
		/// not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			ClaimsDesktopFilter input = obj as ClaimsDesktopFilter;

			if (input == null)
				return false;

			return ((DealerGroup.Name == input.DealerGroup.Name)
					&& (DealerGroup.ID == input.DealerGroup.ID)
					&& (Dealership.Name == input.Dealership.Name)
					&& (Dealership.ID == input.Dealership.ID));
		}

		public override int GetHashCode()
		{
			// Joins the four values that Equals compares, so a group "North" with ID 5 and a
			// dealership "Main" with ID 12 give "North_5_Main_12". Filters that are equal
			// therefore hash alike.
			return string.Format("{0}_{1}_{2}_{3}", 
			    DealerGroup.Name, 
			    DealerGroup.ID, 
			    Dealership.Name, 
			    Dealership.ID).GetHashCode();
		}
	}

}
