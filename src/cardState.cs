using UnityEngine;

public enum CardState
{
    unopen,
    open,
}

/// <summary>
/// Whether a lucky card has been turned over.
/// </summary>
public class cardState : MonoBehaviour
{
    public CardState state;
}
