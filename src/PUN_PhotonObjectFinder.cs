/*
 * Static lookups that find PhotonView objects by viewID and return the view, a component on its
 * GameObject, or the GameObject itself, logging a message and returning null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PUN_PhotonObjectFinder
{
    public static PhotonView FindView(int photonViewId)
    {
        // FindObjectsOfType sees only active loaded objects. The next two lookups use
        // Resources.FindObjectsOfTypeAll, which also returns inactive objects and assets such as
        // prefabs. If IDs repeat, the first match wins.
        PhotonView phView =
            Object.FindObjectsOfType<PhotonView>().FirstOrDefault(pv => pv.viewID == photonViewId);
        if (phView == null)
        {
            Debug.LogWarning("The view couldn't be found.");
            return null;
        }

        return phView;
    }

    public static T FindViewWithComponent<T>(int photonViewId) where T : MonoBehaviour
    {
        PhotonView phView =
            Resources.FindObjectsOfTypeAll<PhotonView>().FirstOrDefault(pv => pv.viewID == photonViewId);
        
        if (phView == null)
        {
            Debug.LogError("The view couldn't be found.");
            return null;
        }
        
        if (phView.GetComponent<T>() != null)
            return phView.GetComponent<T>();
        Debug.LogError("The view doesn't have the component.");
        return null;
    }

    public static GameObject FindViewGameObject(int photonViewId)
    {
        PhotonView phView =
            Resources.FindObjectsOfTypeAll<PhotonView>().FirstOrDefault(pv => pv.viewID == photonViewId);

        if (phView == null)
        {
            Debug.LogWarning("The view couldn't be found.");
            return null;
        }

        return phView.gameObject;
    }

    public static List<T> FindViewsWithComponent<T>() where T : MonoBehaviour
    {
        // Covers active views only. Each view with a T adds one entry, and the list is empty,
        // never null, when none match.
        PhotonView[] phViews =  Object.FindObjectsOfType<PhotonView>();

        List<T> list = new List<T>();

        foreach (var phView in phViews)
        {
            if (phView.GetComponent<T>() != null)
            {
                list.Add(phView.GetComponent<T>());
            }
        }

        return list;
    }
}
