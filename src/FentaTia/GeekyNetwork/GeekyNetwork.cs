/*
 * Reports whether Unity sees any network route; it does not confirm actual internet access.
 */
using UnityEngine;

namespace FentaTia.GeekyNetwork
{
    public class GeekyNetwork
    {
        public static bool isOnline()
        {

            if (Application.internetReachability != NetworkReachability.NotReachable)
                return true;
            else
                return false;

        }
    }
}
