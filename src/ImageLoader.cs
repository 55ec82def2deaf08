/*
 * Downloads an image and, in the request's callback, decodes the bytes into a new texture, then
 * puts a sprite spanning the whole texture, with a centred pivot, on the Image. A failed request
 * or undecodable data logs an error, and a null Image gets nothing.
 */
using System;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fetches an image by its URL and shows it on an Image.
/// </summary>
public class ImageLoader : Singleton<ImageLoader>
{
    public void LoadImage(string url, Image image)
    {
        new HTTPRequest(new Uri(url), HTTPMethods.Get, (HTTPRequest request, HTTPResponse response) =>
        {
            Texture2D texture = new Texture2D(2, 2);
            if (response == null || !response.IsSuccess || !texture.LoadImage(response.Data))
            {
                Debug.LogError("Image Error " + url);
                return;
            }
            if (image != null)
            {
                image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }).Send();
    }
}
