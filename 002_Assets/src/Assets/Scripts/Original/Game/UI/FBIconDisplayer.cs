/*
 * Shows DefaultPic, or loads a Facebook picture in two asynchronous steps: a Graph API call for
 * the picture URL, then a WWW download. m_fbid holds the id asked for most recently. Both steps
 * check it, so a slower answer for an earlier id never replaces a newer picture.
 */
using UnityEngine;
using System.Collections;
using Facebook;

// A player's picture in the room UI: the default picture, or the Facebook picture of the given id.
[RequireComponent(typeof(UITexture))]
public class FBIconDisplayer : MonoBehaviour
{
    public Texture DefaultPic;
    private UITexture m_icon;
    private string m_fbid = string.Empty;

    void Awake()
    {
        m_icon = GetComponent<UITexture>();
    }

    public void GetDefaultPic()
    {
        m_fbid = string.Empty;
        m_icon.mainTexture = DefaultPic;
    }

    public void SetFBID(string fbid)
    {
        gameObject.SetActive(true);
        m_fbid = fbid;
        // With an empty id or no Facebook login, the current texture stays as it is.
        if (string.IsNullOrEmpty(fbid) || !FB.IsLoggedIn)
            return;
        FB.API(Util.GetPictureURL(fbid, 128, 128), HttpMethod.GET, delegate(FBResult result) {
            // The this != null check drops callbacks that arrive after the object was destroyed.
            if (result.Error == null && this != null && fbid == m_fbid)
                StartCoroutine(LoadPicture(fbid, Util.DeserializePictureURLString(result.Text)));
        });
    }

    IEnumerator LoadPicture(string fbid, string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (fbid == m_fbid && string.IsNullOrEmpty(www.error))
            m_icon.mainTexture = www.texture;
        www.Dispose();
    }
}
