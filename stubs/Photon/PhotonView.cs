// Stand-in for PhotonView and Photon.MonoBehaviour (Photon PUN classic): the network view that
// RPCs are addressed to by view ID, and the base class that finds the view on its GameObject.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

    int viewIdField;

    public List<Component> ObservedComponents;

    public int viewID
    {
        get { return viewIdField; }
        set
        {
            if (viewIdField != 0 && views.TryGetValue(viewIdField, out PhotonView old) && old == this) views.Remove(viewIdField);
            viewIdField = value;
            if (value != 0) views[value] = this;
        }
    }

    internal static PhotonView Find(int viewId)
    {
        PhotonView view;
        if (views.TryGetValue(viewId, out view) && view != null) return view;
        views.Remove(viewId);
        return null;
    }

    void OnDestroy()
    {
        PhotonView current;
        if (viewIdField != 0 && views.TryGetValue(viewIdField, out current) && ReferenceEquals(current, this)) views.Remove(viewIdField);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView view;

        public PhotonView photonView
        {
            get
            {
                if (view == null) view = GetComponent<PhotonView>();
                return view;
            }
        }
    }
}
