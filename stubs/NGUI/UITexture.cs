// Stands in for NGUI's UITexture (a widget showing one texture); added for FBIconDisplayer's pictures.
using UnityEngine;

public class UITexture : MonoBehaviour
{
	public Texture mainTexture;
}
