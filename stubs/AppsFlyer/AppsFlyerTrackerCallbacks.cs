// Stand-in for the AppsFlyer Unity plugin: the component that receives the tracker's callbacks.
using UnityEngine;

/// <summary>
/// On a device the AppsFlyer SDK sends its answers (conversion data, deep links) to this
/// component; no SDK runs here, so nothing is ever received.
/// </summary>
public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
}
