/*
 * Steps a mask over a row of UI boxes in three timed passes, then stops on a box chosen by a typed
 * number. It also links buttons to a Java object for Android calls. Start must run first, since it
 * creates the Java object that OnBtnClick uses.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class test : MonoBehaviour
{
    public RectTransform[] boxList;
    public RectTransform mask;
    public Button btn, btn1;
    public InputField input;
    public Button btnn;
    public Text text;


    // Start is called before the first frame update
    void Start()
    {
        btn.onClick.AddListener(OnClickBtn);
        btn1.onClick.AddListener(OnClickBtn1);
        btnn.onClick.AddListener(OnBtnClick);


        _ajc = new AndroidJavaObject("com.pelvevel.xiaoxiaole.Unity2Android");
    }

    public void OnBtnClick()
    {
        _ajc.Call<bool>("showToast", "this is unity");
    }

    public void FromAndroid(string content)
    {
        text.text = content;
    }


    IEnumerator Move(int index)
    {
        for (int i = 0; i < boxList.Length; i++)
        {
            // t is 0.05 * i and Lerp clamps it to 1; for i = 2, t = 0.1, so time = 0.04 + 0.01 *
            // 0.1 = 0.041 s.
            var time = Mathf.Lerp(0.04f, 0.05f, 0.05f * i);
            Debug.Log("---time----=" + time);
            mask.transform.DOLocalMove(boxList[i].localPosition, time);
            yield return new WaitForSeconds(0.05f);
        }

        for (int i = 0; i < boxList.Length; i++)
        {
            var time = Mathf.Lerp(0.05f, 0.065f, 0.05f * i);
            Debug.Log("---time3----=" + time);
            mask.transform.DOLocalMove(boxList[i].localPosition, time);
            // Moves start every 0.05 s whatever the tween length, so in this pass and the next a
            // tween longer than 0.05 s is still running when the next move starts.
            yield return new WaitForSeconds(0.05f);
        }

        for (int i = 0; i < boxList.Length; i++)
        {
            var time = Mathf.Lerp(0.065f, 0.08f, 0.05f * i);
            Debug.Log("---time2----=" + time);
            mask.transform.DOLocalMove(boxList[i].localPosition, time);
            yield return new WaitForSeconds(0.05f);
        }

        // Ends on boxList[index - 1]. Index 0 keeps the third pass's final position, and an index
        // above boxList.Length ends on the last box.
        for (int i = 0; i < index && i < boxList.Length; i++)
        {
            mask.transform.DOLocalMove(boxList[i].localPosition, 0.1f);
            yield return new WaitForSeconds(0.1f);
        }
    }

    AndroidJavaObject _ajc;


    private void OnClickBtn()
    {
        // Empty or non-numeric text moves nothing.
        int index;
        if (int.TryParse(input.text, out index))
            StartCoroutine(Move(index));
    }

    private void OnClickBtn1()
    {
        // Needs at least one box and snaps instantly rather than tweening.
        mask.localPosition = boxList[0].localPosition;
    }
}
