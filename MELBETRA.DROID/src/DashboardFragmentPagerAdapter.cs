/*
 * Supplies the dashboard's swipeable pages. The constructor builds the page fragments and their
 * titles once, in a fixed order, and the pager reads them back by position through Count, GetItem
 * and GetPageTitleFormatted. ClearAllFragments removes every built fragment from a given manager
 * and empties both lists, which leaves Count at zero.
 */
using Android.Support.V4.App;
using Java.Lang;
using MELBETRA.PortableLibrary;
using System.Collections.Generic;

namespace MELBETRA.DROID
{
    public class DashboardFragmentPagerAdapter : FragmentStatePagerAdapter
    {
        /// <summary>
        /// Parallel to _titles: index i of each list belongs to the same page, so every Add here
        /// must be matched by one Add there.
        /// </summary>
        private List<Android.Support.V4.App.Fragment> _fragments = new List<Android.Support.V4.App.Fragment>();
        /// <summary>
        /// Held as Java strings because GetPageTitleFormatted must return an ICharSequence, which
        /// Java.Lang.String implements, so each title is returned without conversion.
        /// </summary>
        private List<Java.Lang.String> _titles = new List<Java.Lang.String>();

        public DashboardFragmentPagerAdapter(Android.Support.V4.App.FragmentManager fm, Android.Content.Context context) : base(fm)
        {
            Dashboard_ContractsFragment contractsFragment = new Dashboard_ContractsFragment();
            Dashboard_ClaimsFragment claimsFragment = new Dashboard_ClaimsFragment();
            Dashboard_WarrantyForeverFragment warrantyForeverFragment = new Dashboard_WarrantyForeverFragment();
            Dashboard_RollingTrendFragment rollingTrendFragment = new Dashboard_RollingTrendFragment();

            _fragments.Add(contractsFragment);
            _titles.Add(new Java.Lang.String("CONTRACTS"));

            _fragments.Add(claimsFragment);
            _titles.Add(new Java.Lang.String("CLAIMS"));

            // The third page is added only when access is exactly true. Without it the rolling
            // trend page moves from position 3 to position 2, and four pages become three.
            if (User.Instance.WarrantyForeverAccess == true)
            {
                _fragments.Add(warrantyForeverFragment);
                _titles.Add(new Java.Lang.String("WARRANTY FOREVER®"));
            }

            _fragments.Add(rollingTrendFragment);
            _titles.Add(new Java.Lang.String("ROLLING TREND"));
        }

        public override int Count
        {
            get
            {
                return _fragments.Count;
            }
        }

        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            return _fragments[position];
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            return _titles[position];
        }

        /// <summary>
        /// Each fragment is removed in its own committed transaction. The lists are cleared
        /// afterwards so the pager no longer hands out fragments that were removed.
        /// </summary>
        public void ClearAllFragments(Android.Support.V4.App.FragmentManager fragmentManager)
        {
            for (int i = 0; i < _fragments.Count; i++)
            {
                fragmentManager.BeginTransaction().Remove(_fragments[i]).Commit();
            }

            _fragments.Clear();
            _titles.Clear();
        }

    }
}
