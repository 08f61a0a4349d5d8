using UnityEngine;

public class csTile : MonoBehaviour {
	private bool isTouch = false;
	private int tileNum = -1;
	private Texture img; 
	void Start () {
	}
	/// <summary>
	/// Every tile runs this raycast, so one tap sends _OnMouseUp once per tile to the hit object;
	/// isTouch in _OnMouseUp keeps only the first.
	/// </summary>
	void Update () {
		if (csGameManager.isWait) {
			return;
		}
		//모바일 단말기 터치 이벤트
		if( Input.GetButtonDown("Fire1") ){
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			// 레이가 충돌 하였는가를 판별한다.
			if(Physics.Raycast(ray, out hit, Mathf.Infinity)){
				GameObject go = hit.transform.gameObject;
				go.SendMessage("_OnMouseUp", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void _OnMouseUp(){
		//이소스는 클릭의 연사를 한 번으로 제한하는 소스
		if( isTouch == true ){
			return;
		}
		isTouch = true;
		//자신이 클릭한 카드의 번호를 얻기 위해 자신의 태그명을 substring 한다.
		csGameManager.cardNum = int.Parse (this.gameObject.tag.Substring (4));
		//게임메니져에  클릭한 내 상태를 보낸다.
		GameObject obj = GameObject.FindWithTag ("GAMEMANAGER");
		obj.SendMessage ("setStateClick", SendMessageOptions.DontRequireReceiver);
	}

	void OpenCard(){
		this.animation.Play ("aniOpen");
	}

	void OpenImage()
	{
		int img_Num = 0;

		// 액세스하고자 하는 이미지
		img = csGameManager.img_Model;
		
		// img_Num ends as the last slot holding tileNum.
		for (int i=0; i<csGameManager.countX*csGameManager.countZ; i++) {
			if(tileNum == csGameManager.arTiles[i]){
				img_Num = i;
			}
		}
		
		//  타일수 - 좌우(가로) 타일수
		int tileX = tileNum % csGameManager.countX;
		
		
		//  타일수 - 상하(세로) 타일수
		int tileZ = tileNum / csGameManager.countX;
		
		/// -------UV값을 계산한다 --
		float shiftX = (float)1 / csGameManager.countX;
		float shiftZ = (float)1 / csGameManager.countZ;
		
		float u = shiftX * tileX;
		// Texture v grows upward while rows count down from the top, so row 0 of a 4-row grid gets
		// v = 1 - 0 - 0.25 = 0.75.
		float v = 1 - shiftZ * tileZ - shiftZ;
		
		// Retags the tile so the next tap and ChangeTile read the number of the piece now shown.
		this.gameObject.tag = "TILE" + tileNum;
		this.renderer.material.mainTextureScale = new Vector2 (shiftX, shiftZ);
		this.renderer.material.mainTextureOffset = new Vector2 (u, v);
		this.renderer.material.mainTexture = img;
	}

	void ChangeTile()
	{
		// Only the two tiles of the swap change: the one holding lastNum takes cardNum and the
		// other way round.
		int state_Num = int.Parse (this.gameObject.tag.Substring (4));
		if (csGameManager.lastNum == state_Num) {
			tileNum = csGameManager.cardNum;
		} else if (csGameManager.cardNum == state_Num) {
			tileNum = csGameManager.lastNum;
		} else {
			Debug.Log("Value dir load fail that call by value to csTile.MoveTile()");			
			return;
		}
		this.OpenCard();
	}
	/// <summary>
	/// Clears the tap lock after the close animation, so the tile accepts a tap again.
	/// </summary>
	void onCardClosed(){
		isTouch = false;
	}
}
