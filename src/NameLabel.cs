/*
 * Each frame, places this label above the tracked player in viewport space, copies the player's
 * name into both text elements, sizes and colors a bar from pd.eeddf, and switches two badge
 * objects from pls.memberType; it destroys itself once the player is gone and pauses while
 * rootChild is inactive.
 */
using UnityEngine;

/*
 * プレイヤーの上に名前を表示する
 */
public class NameLabel : MonoBehaviour{
	public GameObject rootChild;
	public GameObject rootRootChild;
	public Transform player;
	public GUIText mainText;
	public GUIText shadowText;
	public GUITexture hpLine;
	public GameObject Top1;
	public GameObject Top100;
	public PlayerDamage pd;
	public PlayerLocationSync pls;
	private int previousMemberType=-1;
	private float cameraDistance;
	private float ofst;
	private Camera mainC;
	void LateUpdate () {
		if(!player){
			Destroy(this.gameObject);
			return;
		}
		if(!rootChild.activeSelf)return;
		if(Camera.main && player){

			if(!mainC || mainC!=Camera.main){
				mainC=Camera.main;
			}
			Vector3 vp=new Vector3(player.localPosition.x,player.localPosition.y+2.6f,	player.localPosition.z);
			Vector3 sp=Camera.main.WorldToViewportPoint(vp);
			cameraDistance=Vector3.Distance(mainC.transform.position,player.position);
			// The lift is capped at 40, so distance 25 raises the label by 0.025 viewport units
			// and distance 100 by 0.04.
			if(cameraDistance<40f){
				ofst=cameraDistance;
			}else{
				ofst=40f;
			}

			if(pls && pd){
				if(hpLine.pixelInset.width!=pd.eeddf){
					hpLine.pixelInset = new Rect(-50f,-20f,pd.eeddf,4);
				}

				// A value of exactly 60 gives yellow, and exactly 30 gives red.
				if(pd.eeddf>60f){
					hpLine.color=new Color(0.154f,1f,0.195f,1);
				}else if(pd.eeddf>30f){
					hpLine.color=Color.yellow;
				}else{
					hpLine.color=Color.red;
				}

				//ランキング1位とそれ以外の上位100位以内で表示を切り替える
				if(previousMemberType!=pls.memberType){
					if(pls.memberType>0){
						if(pls.memberType<101){
							if(pls.memberType==1){
								Top1.SetActive(true);
								Top100.SetActive(false);
							}else{
								Top1.SetActive(false);
								Top100.SetActive(true);
							}
						}else{
							Top1.SetActive(false);
							Top100.SetActive(false);
						}
					}else{
						Top1.SetActive(false);
						Top100.SetActive(false);
					}
					previousMemberType=pls.memberType;
				}


			}
			if(mainText.text!=player.name || shadowText.text!=player.name){
				mainText.text=player.name;
				shadowText.text=player.name;
			}
			// A z of zero or less means the point is behind the camera, so the label is hidden
			// rather than drawn mirrored.
			if(sp.z>0f){
				transform.position = new Vector3(sp.x, sp.y+(ofst/1000f));
			
				if(!rootRootChild.activeSelf)
					rootRootChild.SetActive(true);
			}else{
				if(rootRootChild.activeSelf)
					rootRootChild.SetActive(false);
			}
		}
	}
}
