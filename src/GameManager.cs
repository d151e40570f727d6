using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using ShadowPlay.Util;

namespace ShadowPlay {
    public class GameManager : MonoBehaviour {
        /// <summary>
        /// Setting IsPhysicsPaused has side effects: pausing with no pauses left resets the stage
        /// instead of pausing, and each resume uses one pause.
        /// </summary>
        private static bool _isPhysicsPaused = false;
        public static bool IsPhysicsPaused {
            get {
                return _isPhysicsPaused;
            }
            set {
                if(value){	// if the physics pauses
                    if(currentPauseCnt == 0){
                        EventManager.PostNotification(EventType.GameReset);
                        // Returns before storing the value; ResetGame sets the pause itself, after
                        // currentPauseCnt is refilled.
                        uiManager.StartCoroutine(ResetGame());
                        return;
                    }else{
                        EventManager.PostNotification(EventType.PhysicsPause, null, currentPauseCnt, maxPauseCnt);
                        SoundPlayer.SetMuffle(true);
                    }
                }else{		// when the physics resumes
                    // Only resuming lowers the count, so with maxPauseCnt 1 the player can resume
                    // once, and the next pause request triggers a reset.
                    currentPauseCnt--;
                    EventManager.PostNotification(EventType.PhysicsResume, null, currentPauseCnt, maxPauseCnt);
                    SoundPlayer.SetMuffle(false);
                }
                _isPhysicsPaused = value;
            }
        }
        public static bool isInitFinished = false;
        public static string sceneNameToLoad;
        public static Color colorWhenDisabled = new Color(0.7f,0.7f,0.7f);
        public static Color colorWhenEnabled = new Color(1,1,1);

        public int pauseCnt = 1;	// # of physics pause 

        private static BoxCollider2D bound;	// bound of current map
        private static LineRenderer boundLine;	// Line renderer of the bound(to visualize the bound)
        private static GameUIManager uiManager;		// UI manager
        private static int firstStarCnt;	// number of star
        private static int maxPauseCnt;	// number of pause that able to
        private static int currentPauseCnt;	// number of pause can do
        private static bool isInputAble = false;

        static GameManager(){
            resetFuncs = new List<OnGameReset>();
            
            // Add redundancies remover to OnSceneLoaded
            SceneManager.sceneLoaded += RemoveRedundancies;
        }

        private void Awake(){
            // load scene if the save has scene data
            if(null != sceneNameToLoad && !sceneNameToLoad.Equals(String.Empty)) 
                StageSaver.LoadScene(sceneNameToLoad);

            StageSelector.PlayCurrentThemeBGM();

            GameObject boundObj = GameObject.FindWithTag("bound");
            bound = boundObj.GetComponent<BoxCollider2D>();
            boundLine = boundObj.GetComponent<LineRenderer>();
            
            // load UI manager
            uiManager = GameObject.FindWithTag("ui").GetComponent<GameUIManager>();

            EventManager.AddListener(EventType.GameAwake, Init);
            EventManager.AddListener(EventType.GameEnd, OnGameEnd);
            EventManager.AddListener(EventType.GamePause, OnGamePause);
            EventManager.AddListener(EventType.GameResume, OnGameResume);
        }

        private void Start () {
            EventManager.PostNotification(EventType.GameAwake, this);
            // Listeners added during GameAwake handlers still get AfterGameAwake, which lets them
            // depend on state set up in GameAwake.
            EventManager.PostNotification(EventType.AfterGameAwake, this);
            isInitFinished = true;
        }

        private void Init(EventType eventType, Component sender = null, params object [] param){
            // remove redundancies
            RemoveRedundancies(new Scene(), LoadSceneMode.Single);
            
            // initialize Map Bounds
            boundLine.SetPosition(0, new Vector3(bound.bounds.max.x,bound.bounds.max.y));
            boundLine.SetPosition(1, new Vector3(bound.bounds.max.x,bound.bounds.min.y));
            boundLine.SetPosition(2, new Vector3(bound.bounds.min.x,bound.bounds.min.y));
            // The four corners run clockwise from top right.
            boundLine.SetPosition(3, new Vector3(bound.bounds.min.x,bound.bounds.max.y));
            
            // initialize remainingStarCnt
            Star.remainingStarCnt = firstStarCnt = GameObject.FindGameObjectsWithTag("star").Length;

            // only accept the negative gravity
            Physics2D.gravity = new Vector2(Physics2D.gravity.x, -Mathf.Abs(Physics2D.gravity.y));
            
            // initialize pause count
            currentPauseCnt = maxPauseCnt = pauseCnt;
            
            // startCoroutine
            StartCoroutine(WaitForSetup());
        }

        private static IEnumerator WaitForSetup(){
            // wait for lightsource manager
            yield return new WaitUntil(() => LightsourcesManager.sources != null);

            // wait for lightsource
            foreach(Lightsource source in LightsourcesManager.sources)
                yield return new WaitUntil(() => source != null);
            
            // pause physics
            IsPhysicsPaused = true;

            // start to reveal stage
            uiManager.StartCoroutine(uiManager.RevealStage());
            // wait until reveal is done
            yield return new WaitUntil(() => !uiManager.isSpriteMoving);
            // enable user input
            isInputAble = true;

            EventManager.PostNotification(EventType.GameStart);
        }

        private void Update(){
            if(isInputAble){
                GetInput();
                CheckBallOutOfBound();
            }
        }

        public static void OnPhysicsButtonClicked(){
            if(isInputAble)
                IsPhysicsPaused = !IsPhysicsPaused;
        }

        private void CheckBallOutOfBound(){
            Vector2 minBound = bound.bounds.min, maxBound = bound.bounds.max;
            if(Ball.rigid.transform.position.x < minBound.x || maxBound.x < Ball.rigid.transform.position.x ||
               Ball.rigid.transform.position.y < minBound.y || maxBound.y < Ball.rigid.transform.position.y){
                   Debug.Log("OOB");
                // Input is turned off at once inside ResetGame, so this check does not start a
                // second reset on the next frame.
                StartCoroutine(ResetGame());
            }
        }

        private void GetInput(){
            if(Input.GetKeyUp(KeyCode.Space))	// if space is pressed
                IsPhysicsPaused = !IsPhysicsPaused;
        }
        
        public delegate void OnGameReset();
        private static List<OnGameReset> resetFuncs;
        public static void AddResetFunc(OnGameReset func){
            // A second registration of the same delegate is ignored, so a function runs once per
            // reset.
            if(resetFuncs.Contains(func)) return;
            resetFuncs.Add(func);
        }
        private static void RemoveRedundancies(Scene scene, LoadSceneMode loadSceneMode){
            for(int i=resetFuncs.Count-1; 0<=i; --i){
                OnGameReset func = resetFuncs[i];
                // Drops delegates whose target object has been destroyed, as ResetGame skips them.
                if(null == func || null == func.Target || func.Target.Equals(null)){
                    resetFuncs.RemoveAt(i);
                }
            }
        }

        public static IEnumerator ResetGame(){	// when the ball is dead
            SoundPlayer.PlaySFX(SFX.BallDead);
            
            Ball.rigid.simulated = false;	// sleep ball
            Ball.sprite.enabled = false;	// make invisible
            Ball.particle.Play();	// play dead animation
            isInputAble = false;	// prevent unnecessary input

            // start to hide stage
            uiManager.StartCoroutine(uiManager.HideStage());
            // wait for hide to be done
            yield return new WaitUntil(() => !uiManager.isSpriteMoving);
            
            // reset objects that are neither null nor destroyed
            foreach(OnGameReset func in resetFuncs){
                // Like EventManager, this skips delegates whose target object has been destroyed.
                if(null != func && null != func.Target && !func.Target.Equals(null)){
                    func();
                }
            }
            
            // initialize settings
            Star.remainingStarCnt = firstStarCnt;
            currentPauseCnt = maxPauseCnt;
            // currentPauseCnt must be refilled first; if it were still 0 this setter would start
            // another reset.
            IsPhysicsPaused = true;	// default is pause when the play is start
            
            // reset lightsources
            LightsourcesManager.ResetLightsources();

            // start to reveal stage
            uiManager.StartCoroutine(uiManager.RevealStage());
            // wait until reveal is done
            yield return new WaitUntil(() => !uiManager.isSpriteMoving);
            // enable user input
            isInputAble = true;

            
            EventManager.PostNotification(EventType.GameStart);
        }

        public static IEnumerator EndGame(int dir){
            isInputAble = false;

            // start to hide stage
            uiManager.StartCoroutine(uiManager.HideStage());
            // wait until hide is done
            yield return new WaitUntil(() => !uiManager.isSpriteMoving);

            // Stops camera FixedUpdate while the next stage loads, until GameAwake has run again.
            isInitFinished = false;

            // unlocks next stage
            if(0 < dir) StageSelector.UnlockNextStage();

            // move to next stage
            string sceneName = dir != 0 ? StageSelector.GetNextStageName(dir) : null;

            if(null != sceneName){
                StageSaver.LoadScene(sceneName);
                StageSelector.PlayCurrentThemeBGM();
                
                EventManager.PostNotification(EventType.GameAwake);
                EventManager.PostNotification(EventType.AfterGameAwake);
                
                isInitFinished = true;
            }else {
                SceneManager.LoadSceneAsync("Title(Maybe)");
            }
        }

        private void OnGameEnd(EventType eventType, Component sender = null, params object [] param){
            // Expects param[0] to be an int direction; a missing or other-typed argument throws
            // here.
            StartCoroutine(EndGame((int)param[0]));
        }
        private void OnGamePause(EventType eventType, Component sender = null, params object [] param){
            isInputAble = false;
        }
        private void OnGameResume(EventType eventType, Component sender = null, params object [] param){
            isInputAble = true;
        }
    }
}
