/*
 * Shows a character card as a texture between two frame sprites. The sprites switch between a
 * face-up frame and a card back. An optional BoxCollider2D is kept at the texture size times the
 * scale target's local scale. SetCard, SetTexture and both SetScale overloads resize the collider
 * after their change, while SetBack only swaps the sprites. Whether the card is face up is read
 * back from the left frame's sprite name.
 */
using UnityEngine;

public class CharaCard : MonoBehaviour
{
	[SerializeField]
	private UITexture tex;

	[SerializeField]
	private UISprite frameLeft;

	[SerializeField]
	private UISprite frameRight;
	
	[SerializeField]
	private Transform scaleTarget;

	private const string SPNAME_BACK  = "obj_card";
	private const string SPNAME_FRAME = "frm_yksyk";

	/// <summary>
	/// True only while the left frame shows the face-up frame sprite; the right frame is not
	/// checked.
	/// </summary>
	private bool isFront
	{
		get { return SPNAME_FRAME.CompareTo(frameLeft.spriteName) == 0; }
	}

	public void SetCard(int charaid)
	{
		frameLeft.spriteName  = SPNAME_FRAME;
		frameRight.spriteName = SPNAME_FRAME;
		SetTexture(JrAssetBundleManager.Instance.GetCharacterTexture(charaid));
		SetColliderScale();
	}

	public void SetTexture(Texture texture)
	{
		tex.mainTexture = texture;
		SetColliderScale();
	}

	public void SetTextureActive(bool active)
	{
		tex.gameObject.SetActive(active);
	}

	public void SetBack()
	{
		frameLeft.spriteName  = SPNAME_BACK;
		frameRight.spriteName = SPNAME_BACK;
	}

	public void SetScale(float scale)
	{
		SetScale(Vector3.one * scale);
		SetColliderScale();
	}

	public void SetScale(Vector3 scale)
	{
		scaleTarget.transform.localScale = scale;
		SetColliderScale();
	}

	public Vector3 GetScale()
	{
		return scaleTarget.transform.localScale;
	}

	public void SetAlpha(float alpha)
	{
		GetComponent<NGUIParent>().SetChildAlpha(alpha, transform);
		// While the card shows its back, the character texture is hidden until alpha reaches 0.99:
		// it is hidden at 0.5 and shown at 1.0.
		if(!isFront) {
			SetTextureActive(alpha >= 0.99f);
		}
	}

	// カードのサイズからcolliderのサイズを更新する
	public void SetColliderScale()
	{
		SetColliderScale(1);
	}

	public void SetColliderScale(float scale)
	{
		if(GetComponent<BoxCollider2D>() != null) {
			// Example: a 100x150 texture under scale 0.5, with scale 1, gives a 50x75 collider.
			// Without a BoxCollider2D nothing happens.
			GetComponent<BoxCollider2D>().size = new Vector2(tex.width * scaleTarget.localScale.x * scale,
															 tex.height * scaleTarget.localScale.y * scale);
		}
	}
}
