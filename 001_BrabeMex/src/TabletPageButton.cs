/*
 * Turns a pointer press on this UI object into an onClick callback that carries the page type set
 * in the inspector.
 */
using System;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TabletPageButton : MonoBehaviour, IPointerDownHandler
{
    [SerializeField]
    private TabletPageType tabletPageToGoTo;

    public Action<TabletPageType, Player> onClick { get; set; }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        // This path passes no player; only the page type is supplied.
        onClick?.Invoke(tabletPageToGoTo, null);
    }
}
