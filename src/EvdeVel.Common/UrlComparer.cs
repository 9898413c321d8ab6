using System;
using System.Collections.Generic;

namespace EvdeVel.Common
{
    /// <summary>
    /// Sorting puts the last visited URL first, then named entries before unnamed ones, then newest
    /// visit first, then name and URL.
    /// </summary>
    public class UrlComparer
    {
        public UrlComparer()
        {
        }

        public static int Compare(UrlElement x, UrlElement y)
        {
            int ret;
            string lastVisitUrl = LauncherOption.Instance().LastVisitUrl;
            if (!string.IsNullOrEmpty(lastVisitUrl))
            {
                bool isXLastVisit = x.EqualUrl(lastVisitUrl);
                bool isYLastVisit = y.EqualUrl(lastVisitUrl);
                if (isXLastVisit && !isYLastVisit)
                {
                    return -1;
                }
                else if (!isXLastVisit && isYLastVisit)
                {
                    return 1;
                }
            }

            // empty name always put at last place.
            bool isXEmptyName = string.IsNullOrEmpty(x.Name);
            bool isYEmptyName = string.IsNullOrEmpty(y.Name);
            // Both sides are checked, so if both or neither have a name, the comparison moves on
            // to the visit date.
            if (isXEmptyName && !isYEmptyName)
            {
                return 1;
            }
            else if (!isXEmptyName && isYEmptyName)
            {
                return -1;
            }

            // sort by last visit date
            if (string.IsNullOrEmpty(x.LastVisit))
            {
                // This writes back into the element: a missing visit time is stored as
                // DateTime.MinValue text.
                x.LastVisit = DateTime.MinValue.ToString();
            }
            if (string.IsNullOrEmpty(y.LastVisit))
            {
                y.LastVisit = DateTime.MinValue.ToString();
            }
            DateTime dtFirst = DateTime.MinValue, dtSecond = DateTime.MinValue;
            try
            {
                // If either value fails to parse, both dates stay at MinValue, even when the first
                // one parsed, so the pair falls through to the name comparison.
                dtFirst = Convert.ToDateTime(x.LastVisit);
                dtSecond = Convert.ToDateTime(y.LastVisit);
            }
            catch (FormatException)
            {
                // if meet a error lastvisit value, then do not care it.
            }
            ret = DateTime.Compare(dtFirst, dtSecond);
            if (ret != 0)  //setting this reverse is because we are sorting -- descending order
            {
                ret = ret * -1;
            }
            else  // if last visit is same, sort by name.
            {
                ret = string.Compare(x.Name, y.Name);
                // make sure return is not 0, because SortedList will treat as same.
                if (ret == 0)
                {
                    ret = string.Compare(x.Url, y.Url);
                }
            }
            return ret;
        } // method Compare
    } // class UrlComparer
} // namespace EvdeVel.Common
