/*
 * Holds one grid piece's colour, selection flag, grid indices and target position, and moves the
 * piece toward that target.
 */
using UnityEngine;
using DG.Tweening;
public class Star : MonoBehaviour
{
    public int color;
    public Vector2 desPosition;
    public bool selected;

    private float MOVE_SPEED = 100;
    public int index_i;
    public int index_j;

    /// <summary>
    /// Each axis that differs from desPosition starts a 0.1 s tween. When the piece is below or to
    /// the left of its target, that coordinate is also set directly, so upward and rightward moves
    /// jump straight there.
    /// </summary>
    public void updatePosition()
    {
        if (desPosition.y != transform.localPosition.y)
        {
            gameObject.transform.DOLocalMoveY(desPosition.y, 0.1f);
            if (transform.localPosition.y < desPosition.y)
            {
                transform.localPosition = new Vector2(transform.localPosition.x, desPosition.y);
            }
        }

        if (desPosition.x != transform.localPosition.x)
        {
            gameObject.transform.DOLocalMoveX(desPosition.x, 0.1f);
            if (transform.localPosition.x < desPosition.x)
            {
                transform.localPosition = new Vector2(desPosition.x, transform.localPosition.y);
            }
        }
    }

    /// <summary>
    /// Sets the same public index fields that GetIndexI and GetIndexJ return.
    /// </summary>
    public void setIndex_ij(int i, int j)
    {
        index_i = i;
        index_j = j;
    }
    public int GetIndexI()
    {
        return index_i;
    }
    public int GetIndexJ()
    {
        return index_j;
    }


}
