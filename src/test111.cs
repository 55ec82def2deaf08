/*
 * On each GUI event, creates a new Java object and calls its string-returning showToast, then
 * labels and logs the result, or labels the exception text instead.
 */
using System;
using UnityEngine;

public class test111 : MonoBehaviour
{
    private void OnGUI()
    {
        try
        {
            var res = new AndroidJavaObject("com.pelvevel.eliminate.MainActivity").Call<string>("showToast");
            GUI.Label(new Rect(10, 10, 500, 500), res);
            print(res);
        }
        catch (Exception e)
        {
            GUI.Label(new Rect(10, 10, 500, 500), e.ToString());
        }
    }
}
