using UnityEngine;
using ShadowPlay.Util;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

namespace ShadowPlay{
	/// <summary>
	/// Keeps the camera rig inside the stage bound, follows the ball while physics runs and handles
	/// drag and pinch or scroll zoom; expects exactly two child cameras kept at the same
	/// orthographic size.
	/// </summary>
	public class CameraMovement : MonoBehaviour {		
		public GameObject backgroundPrefab;
		public Material darkBackgroundMat;

		private Transform ball;
		private Bounds bound;
		private Vector2 cameraMin;
		private Vector2 cameraMax;
		private Vector2 ballMinPixel;
		private Vector2 ballMaxPixel;
		private float cameraMaxSize;
		
		private Vector3 firstCameraPos;
		private float firstCameraSize;
		[Range(0f, 0.5f)] public float paddingPercent = 0.07f;
		public float resizeSpeed = 8;
		public float moveSpeed = 16;
		public float cameraMinSize = 1;
		/// <summary>
		/// Static so any script can freeze camera movement; it is set back to true on init, on
		/// physics resume and on reset.
		/// </summary>
		public static bool moveable = true;

		private Vector2 lastMousePos;
		private Touch lastTouch;
		private Camera[] cameras = new Camera[2];

		private void Awake(){
			EventManager.AddListener(EventType.GameAwake, Init);

			EventManager.AddListener(EventType.PhysicsResume, (EventType e, Component sender, object[] param) => {
				moveable = true;
			});
			
			GameManager.AddResetFunc(Reset);
		}

		private void Init(EventType eventType, Component sender = null, params object[] param){
			moveable = true;
			
			int cameraIterator = 0;
			// More than two children would overflow the two-slot array, and fewer would leave a
			// null camera for the code below.
			foreach(Transform child in transform){
				cameras[cameraIterator++] = child.GetComponent<Camera>();
			}
			
			ball = GameObject.FindWithTag("ball").transform;
			bound = GameObject.FindWithTag("bound").GetComponent<BoxCollider2D>().bounds;
			
			// Has to run before CalcMaxAndMin, because it may shrink bound along one axis to match
			// the camera's aspect.
			cameraMaxSize = GetMaxCameraSize();	// maximize camera size
			cameras[0].orthographicSize = cameraMaxSize;
			cameras[1].orthographicSize = cameraMaxSize;
			
			CalcMaxAndMin();	// get camMin and camMax
			Vector3 moveVec = transform.position;
			moveVec.x = Mathf.Clamp(moveVec.x, cameraMin.x, cameraMax.x);
			moveVec.y = Mathf.Clamp(moveVec.y, cameraMin.y, cameraMax.y);
			transform.position = moveVec;

			// Saved after clamping, so Reset returns to a position that is already legal.
			firstCameraPos = transform.position;
			firstCameraSize = cameras[0].orthographicSize;

			// background image
			GameObject bgImage1 = GameObject.Instantiate(backgroundPrefab);
			bgImage1.GetComponent<RawImage>().texture = Resources.Load<Texture>("Background/" + StageSelector.GetCurrentStageBackgroundName());
			bgImage1.GetComponent<Canvas>().worldCamera = GameObject.FindWithTag("bloomCamera").GetComponent<Camera>();
			bgImage1.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;

			// dark background image
			GameObject bgImage2 = GameObject.Instantiate(backgroundPrefab);
			bgImage2.GetComponent<RawImage>().texture = Resources.Load<Texture>("Background/" + StageSelector.GetCurrentStageBackgroundName());
			bgImage2.GetComponent<Canvas>().worldCamera = GameObject.FindWithTag("bloomCamera").GetComponent<Camera>();
			bgImage2.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			bgImage2.GetComponent<RawImage>().material = darkBackgroundMat;
			bgImage2.name = "Background_Dark";
		}

		private void FixedUpdate(){
			if(!GameManager.isInitFinished) return;
			if(!moveable) return;
			
			CalcMaxAndMin();

			// move the camera to the mouse position.
			Vector3 moveVec = GetCameraDragVector(transform.position);
			if(!GameManager.IsPhysicsPaused){	// if the physics is running
				// move the camera to the ball
				Vector3 followVec = GetCameraMoveVector(transform.position, ball.position);
				Vector3 vecToMove = Vector3.zero;
				// x axis
				if((moveVec.x != 0 && followVec.x != 0) && (Mathf.Sign(moveVec.x) != Mathf.Sign(followVec.x)))
					vecToMove.x = followVec.x;
				else
					vecToMove.x = Mathf.Max(Mathf.Abs(moveVec.x), Mathf.Abs(followVec.x)) * Mathf.Sign(moveVec.x + followVec.x);
				// y axis
				if((moveVec.y != 0 && followVec.y != 0) && (Mathf.Sign(moveVec.y) != Mathf.Sign(followVec.y)))
					vecToMove.y = followVec.y;
				else
					vecToMove.y = Mathf.Max(Mathf.Abs(moveVec.y), Mathf.Abs(followVec.y)) * Mathf.Sign(moveVec.y + followVec.y);
				transform.position += vecToMove;
			}
			else {
				transform.position += moveVec;
			}

			// Mouse scroll takes priority, and pinch is read only when there is no scroll this
			// frame.
			float scrollDelta = Input.mouseScrollDelta.y != 0 ? Input.mouseScrollDelta.y : GetTouchZoomDelta();
			
			if(scrollDelta != 0){
				// resize camera
				// A positive delta (scroll up or fingers spreading) shrinks the size, which zooms
				// in.
				float newSize = cameras[0].orthographicSize + resizeSpeed * -scrollDelta * Time.deltaTime;
				newSize = Mathf.Clamp(newSize, cameraMinSize, cameraMaxSize);
				cameras[0].orthographicSize = newSize;
				cameras[1].orthographicSize = newSize;
				
				// recalculate max and min
				CalcMaxAndMin();

				// clamp the current camera pos inside the new area.
				Vector3 nowPos = transform.position;
				nowPos.x = Mathf.Clamp(nowPos.x, cameraMin.x, cameraMax.x);
				nowPos.y = Mathf.Clamp(nowPos.y, cameraMin.y, cameraMax.y);
				transform.position = nowPos;
			}
		}

		// return the camera movement vector to put the ball in the padding area
		private Vector3 GetCameraMoveVector(Vector2 cameraPos, Vector2 posToFollow){
			// The ball position is in screen pixels here, so it can be compared with the padded
			// pixel rectangle.
			Vector2 ballPos = cameras[0].WorldToScreenPoint(posToFollow);

			if(IsPointExistsBetween(ballMinPixel, ballPos, ballMaxPixel)) return Vector2.zero;
			// assign the target camera pos
			Vector2 targetCameraPos = cameraPos;

			float xAdj=0, yAdj=0;

			// check whether exists between x or not.
			if(!IsFloatExistsBetween(ballMinPixel.x, ballPos.x, ballMaxPixel.x))
				xAdj = ballPos.x < ballMinPixel.x ? ballPos.x - ballMinPixel.x : ballPos.x - ballMaxPixel.x;
			// check whether exists between y or not.
			if(!IsFloatExistsBetween(ballMinPixel.y, ballPos.y, ballMaxPixel.y))
				yAdj = ballPos.y < ballMinPixel.y ? ballPos.y - ballMinPixel.y : ballPos.y - ballMaxPixel.y;

			// Subtracting the world point of the viewport origin turns a pixel offset into a world
			// offset; with size 5 on a 1000 px high view, 100 px comes to 1 world unit.
			targetCameraPos += (Vector2)(	// change screen size vector to world size vector
				cameras[0].ScreenToWorldPoint(new Vector2(xAdj, yAdj)) - 
				cameras[0].ScreenToWorldPoint(cameras[0].pixelRect.min)
			);

			// clamp value
			targetCameraPos.x = Mathf.Clamp(targetCameraPos.x, cameraMin.x, cameraMax.x);
			targetCameraPos.y = Mathf.Clamp(targetCameraPos.y, cameraMin.y, cameraMax.y);

			return targetCameraPos - cameraPos;
		}

		// return the camera movement vector to move the camera by mouse drag
		private Vector3 GetCameraDragVector(Vector2 cameraPos){
			// Keeping lastMousePos current while the button is up keeps the first drag frame from
			// jumping by the distance the pointer moved while released.
			if(!Input.GetMouseButton(0)){
				lastMousePos = Input.mousePosition;
				return Vector3.zero;
			}

			// calculate the drag vector
			Vector2 mousePos = Input.mousePosition;
			Vector2 moveVec = Vector2.zero;

			if(Input.touchCount < 1)
				moveVec = cameras[0].ScreenToWorldPoint(lastMousePos) - cameras[0].ScreenToWorldPoint(mousePos);
			else if(Input.touchCount == 1){
				Touch touch = Input.GetTouch(0);
				// Skips a touch whose position and delta are unchanged since the last applied one,
				// so the same delta is not applied twice.
				if(touch.position != lastTouch.position || touch.deltaPosition != lastTouch.deltaPosition){
					moveVec = cameras[0].ScreenToWorldPoint(cameras[0].pixelRect.min) - cameras[0].ScreenToWorldPoint(touch.deltaPosition);
					lastTouch = touch;
				}
			}

			// make target camera movement and clamp the value
			Vector2 targetCameraPos = cameraPos + moveVec;
			targetCameraPos.x = Mathf.Clamp(targetCameraPos.x, cameraMin.x, cameraMax.x);
			targetCameraPos.y = Mathf.Clamp(targetCameraPos.y, cameraMin.y, cameraMax.y);
			
			lastMousePos = mousePos;

			return targetCameraPos - cameraPos;
		}

		private float GetTouchZoomDelta(){
			if(Input.touchCount == 2){	// if there are two fingers
				Touch touchZero = Input.GetTouch(0);
				Touch touchOne = Input.GetTouch(1);
				Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
				Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
				float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
				float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
	
				// The change in finger distance is scaled by 0.05, so a 100 px spread gives a
				// delta of 5, the same as five scroll notches.
				return (touchDeltaMag - prevTouchDeltaMag) * 0.05f;
			}
			return 0;
		}

		// return the maximum size of the camera
		private float GetMaxCameraSize(){
			Vector2 value = new Vector2(cameras[0].orthographicSize * 2 * cameras[0].aspect, cameras[0].orthographicSize * 2);
			Vector2 ratio = new Vector2(bound.size.x / value.x, bound.size.y / value.y);
			float returnValue = 0;
			if(ratio.x < ratio.y){
				returnValue = cameras[0].orthographicSize * ratio.y;
				value *= ratio.y;
			}else{
				returnValue = cameras[0].orthographicSize * ratio.x;
				value *= ratio.x;
			}
			if(ratio.x/ratio.y != 1){	// maximum size is when y size of the camera is same with bound
				if(ratio.x < ratio.y){
					bound.size = new Vector3(value.x, bound.size.y, bound.size.z);
				}else{
					bound.size = new Vector3(bound.size.x, value.y, bound.size.z);
				}
			}
			return returnValue;
		}

		// calculate the maximum and minimum of the camera position
		private void CalcMaxAndMin(){
			// padding value
			float padding = cameras[0].pixelRect.height * paddingPercent;
			// camerarMin = boundMin - pixelMin + cameraPos
			cameraMin = bound.min - (cameras[0].ScreenToWorldPoint(cameras[0].pixelRect.min) - cameras[0].transform.position);
			// calculate the maximum of the camera
			cameraMax = bound.max - (cameras[0].ScreenToWorldPoint(cameras[0].pixelRect.max) - cameras[0].transform.position);
			// calculate the range of the ball pixel
			ballMinPixel = cameras[0].pixelRect.min - new Vector2(-padding, -padding);
			ballMaxPixel = cameras[0].pixelRect.max - new Vector2(padding, padding);
		}

		private bool IsPointExistsBetween(Vector2 min, Vector2 pos, Vector2 max){
			return min.x <= pos.x && pos.x <= max.x && min.y <= pos.y && pos.y <= max.y;
		}

		private bool IsFloatExistsBetween(float min, float x, float max){
			return min <= x && x <= max;
		}
		
		private void Reset(){
			transform.position = firstCameraPos;
			cameras[0].orthographicSize = firstCameraSize;
			cameras[1].orthographicSize = firstCameraSize;
			moveable = true;
		}
	}
}
