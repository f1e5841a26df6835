/*
 * Keeps the root CanvasScaler's reference resolution matched to the screen's portrait or landscape
 * state, and can optionally set the device's orientation rules. After enabling, Update waits
 * detectCanvasOrientationDelay seconds, then compares screenOrientation with canvasOrientation
 * each frame. On a mismatch it runs a coroutine that swaps the resolution's long and short edges,
 * toggles the portrait and landscape object lists and fires the change event. When
 * setDeviceOrientation is on, OnEnable applies targetScreenOrientation and OnDisable applies
 * oldScreenOrientation to Unity's Screen settings. ScreenOrientationConfig holds one such rule
 * set, plus the helper that folds left, right and upside-down variants into Landscape and
 * Portrait.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PromotSystem
{
    [Serializable]
    public class ScreenOrientationConfig
    {
        public string tempName;
        public ScreenOrientation orientation = ScreenOrientation.AutoRotation;
        public bool autorotateToPortrait = false;
        public bool autorotateToPortraitUpsideDown = false;
        public bool autorotateToLandscapeRight = false;
        public bool autorotateToLandscapeLeft = false;


		public override string ToString() {
			return string.Format ("{5} Config {0}:{1},{2},{3},{4}",orientation, autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown,tempName);
		}

        /// <summary>
        /// Clamps the target, then rejects it in two cases: the config has a fixed orientation of
        /// the other family, or neither autorotate flag of the target's family is on. The flag
        /// check applies even to a fixed orientation. Example: AutoRotation with both portrait
        /// flags off rejects PortraitUpsideDown, which clamps to Portrait.
        /// </summary>
        public bool IsAvailableOrientation(ScreenOrientation targetOrientation)
        {
            bool isAvailable = true;
            targetOrientation = ClampScreenOrientationType(targetOrientation);
            if (orientation != ScreenOrientation.AutoRotation)
                if (ClampScreenOrientationType(targetOrientation) != ClampScreenOrientationType(orientation))
                {
                    isAvailable = false;
                }

            if (targetOrientation == ScreenOrientation.Portrait && autorotateToPortrait == false && autorotateToPortraitUpsideDown == false ||
                targetOrientation == ScreenOrientation.Landscape && autorotateToLandscapeLeft == false && autorotateToLandscapeRight == false)
            {
                isAvailable = false;
            }

            return isAvailable;
        }

        /// <summary>
        /// Maps LandscapeLeft and LandscapeRight to Landscape and PortraitUpsideDown to Portrait;
        /// any other value, including AutoRotation and Unknown, comes back unchanged.
        /// </summary>
        public static ScreenOrientation ClampScreenOrientationType(ScreenOrientation target)
        {
            if (target == ScreenOrientation.LandscapeLeft || target == ScreenOrientation.LandscapeRight)
            {
                target = ScreenOrientation.Landscape;
            }
            else if (target == ScreenOrientation.PortraitUpsideDown)
            {
                target = ScreenOrientation.Portrait;
            }
            return target;
        }
    }

    public class PromotCanvasOrientation : MonoBehaviour
    {
        /// <summary>
        /// Invoked after a canvas swap finishes, and at once when SetCanvasOrientation gets
        /// AutoRotation or Unknown.
        /// </summary>
        [SerializeField]
        UnityEvent _canvasOrientationChangeEvent = new UnityEvent();

        [Header("Orientation Infos")]
        bool inChangeCanvasOrientation = false;

        public bool setDeviceOrientation = false;

		public List<GameObject> portraitStateItems = new List<GameObject>();

		public List<GameObject> landscapeStateItems = new List<GameObject>();


        void TriggerOrientationChangeEvent()
        {
            _canvasOrientationChangeEvent.Invoke();
        }


		void SetScreenStateItems()
		{
			var state = canvasOrientation;
			SetScreenStateItems (state);
		}

		/// <summary>
		/// Activates the portrait list only for Portrait and the landscape list only for Landscape;
		/// any other state deactivates both.
		/// </summary>
		void SetScreenStateItems(ScreenOrientation state)
		{
			PromotDetailFillItem.SetActive(portraitStateItems, state == ScreenOrientation.Portrait);
			PromotDetailFillItem.SetActive(landscapeStateItems, state == ScreenOrientation.Landscape);
		}






        [SerializeField]
        private CanvasScaler _rootCanvasScaler;
        public CanvasScaler rootCanvasScaler
        {
            get
            {
                if (_rootCanvasScaler == null)
                {
                    _rootCanvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
                }

                return _rootCanvasScaler;
            }
        }


        public static ScreenOrientation screenOrientation
        {
            get
            {
                // Returns only Landscape or Portrait: LandscapeLeft and LandscapeRight become
                // Landscape, and every other value, AutoRotation and Unknown included, becomes
                // Portrait. In the editor the state comes from comparing Screen.width with
                // Screen.height, and a square screen counts as Portrait.
                ScreenOrientation state = Screen.orientation;
                if (Application.isEditor)
                {
                    state = Screen.width > Screen.height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
                }

                if (state == ScreenOrientation.LandscapeLeft || state == ScreenOrientation.LandscapeRight)
                {
                    state = ScreenOrientation.Landscape;
                }
                else
                    state = ScreenOrientation.Portrait;

                return state;
            }
        }


        public static ScreenOrientation deviceOrientation
        {
            get
            {
                // Unlike screenOrientation, this keeps the reversed variants. On a device,
                // Input.deviceOrientation reporting LandscapeRight or PortraitUpsideDown overrides
                // Screen.orientation, which SetDeviceToScreenOrientation uses to pick the variant
                // the device is held in.
                ScreenOrientation state = Screen.orientation;
                if (Application.isEditor)
                {
                    state = Screen.width > Screen.height ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
                }
                else
                {

                    if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                    {
                        state = ScreenOrientation.LandscapeRight;
                    }
                    else if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                    {
                        state = ScreenOrientation.PortraitUpsideDown;
                    }

                }
                return state;
            }
        }

        public ScreenOrientation canvasOrientation
        {
            get
            {
                // Derived from the reference resolution, not the screen: 1080x1920 gives Portrait,
                // and a square resolution gives Landscape.
                if (rootCanvasScaler.referenceResolution.x < rootCanvasScaler.referenceResolution.y)
                {
                    return ScreenOrientation.Portrait;
                }
                else
                {
                    return ScreenOrientation.Landscape;
                }
            }
        }


        public bool detectCanvasOrientation = true;
        public float detectCanvasOrientationDelay = 1.0f;
        /// <summary>
        /// Countdown before Update begins checking; OnEnable sets it to
        /// detectCanvasOrientationDelay, so this starting value is replaced on every enable.
        /// </summary>
        float detectCanvasOrientationLeft = 0.5f;

        void OnEnable()
        {
            SetScreenStateItems();
            detectCanvasOrientationLeft = detectCanvasOrientationDelay;
            // Cleared here because a swap coroutine stopped by deactivation never reaches its own
            // reset, which would leave Update unable to check.
            inChangeCanvasOrientation = false;
            PromotDebug.Log(string.Format(" detect : {0}, delay : {1}", detectCanvasOrientation, detectCanvasOrientationLeft));
            ChangeDeviceToTargetScreenOrientation();
        }

        void OnDisable()
        {

            ChangeDeviceBackToScreenOrientation();
        }

        void Start()
        {
        }

        void Update()
        {
            // Checks every frame once the countdown has run out and no swap is in progress;
            // otherwise it only logs the state.
            if (detectCanvasOrientation && !inChangeCanvasOrientation && detectCanvasOrientationLeft <= 0)
            {
                CheckCanvasOrientation();
            } else {
                PromotDebug.Log(string.Format(" target : {0}, Canvas : {1}, Device : {2}, Delay Left{3}, inchangeing {4}", screenOrientation, canvasOrientation, deviceOrientation, detectCanvasOrientationLeft, inChangeCanvasOrientation));
			}

            // Counts down with unscaled time, so a zero timeScale does not stall it, and stops
            // once below zero. With a delay of 1.0, checks start about one second after enabling.
            if (detectCanvasOrientationLeft >= 0)
            {
                detectCanvasOrientationLeft -= Time.unscaledDeltaTime;
            }

        }




        public void CheckCanvasOrientation()
        {
            ScreenOrientation screenOrientationType = screenOrientation;
            // Both sides yield only Portrait or Landscape, so a coroutine starts only when screen
            // and canvas differ.
            if (screenOrientationType != canvasOrientation)
                SetCanvasToOrientation(screenOrientationType);
        }



        public void SetCanvasToOrientation(ScreenOrientation target)
        {
            PromotDebug.Log(string.Format(" target : {0}, Canvas : {1}, Device : {2}", target, canvasOrientation, deviceOrientation));
            StartCoroutine(SetCanvasOrientation(target));
        }



        IEnumerator SetCanvasOrientation(ScreenOrientation target)
        {
            // AutoRotation and Unknown leave the canvas untouched but still notify listeners, and
            // inChangeCanvasOrientation is never set for them.
            if (target == ScreenOrientation.AutoRotation || target == ScreenOrientation.Unknown)
            {
                TriggerOrientationChangeEvent();
                PromotDebug.Log(string.Format(" Ignore SetCanvasOrientation : {0}", target));
                yield break;
            }

            inChangeCanvasOrientation = true;

            target = ScreenOrientationConfig.ClampScreenOrientationType(target);

            Vector2 oriResolution = rootCanvasScaler.referenceResolution;

            // The two edge lengths are kept and only their order changes: 1920x1080 switched to
            // Portrait becomes 1080x1920, and a resolution already in the target order is written
            // back unchanged.
            float shortEdge = Mathf.Min(oriResolution.x, oriResolution.y);
            float longEdge = Mathf.Max(oriResolution.x, oriResolution.y);

            if (target == ScreenOrientation.Landscape)//switch to landscape
            {
                rootCanvasScaler.referenceResolution = new Vector2(longEdge, shortEdge);
            }
            else if (target == ScreenOrientation.Portrait)//swtich to portrait
            {
                rootCanvasScaler.referenceResolution = new Vector2(shortEdge, longEdge);
            }

			SetScreenStateItems(target);

            // Waiting to the end of the frame lets the new resolution and object states apply
            // before listeners run; the second wait keeps inChangeCanvasOrientation set for one
            // more frame of skipped checks.
            yield return new WaitForEndOfFrame();

            TriggerOrientationChangeEvent();

            yield return new WaitForEndOfFrame();

            inChangeCanvasOrientation = false;
            PromotDebug.Log(string.Format(" End SetCanvasOrientation : {0}", target));
        }


        /// <summary>
        /// Applied by OnDisable, while targetScreenOrientation below is applied by OnEnable.
        /// </summary>
        [SerializeField]
        ScreenOrientationConfig oldScreenOrientation= new ScreenOrientationConfig();

        [SerializeField]
        ScreenOrientationConfig targetScreenOrientation = new ScreenOrientationConfig();
        public void ChangeDeviceToTargetScreenOrientation()
        {
            SetDeviceToScreenOrientation(targetScreenOrientation);
        }

        public void ChangeDeviceBackToScreenOrientation()
        {
            SetDeviceToScreenOrientation(oldScreenOrientation);
        }
        void SetDeviceToScreenOrientation(ScreenOrientationConfig target)
        {
            // Does nothing when device control is off, when no root CanvasScaler is found, or when
            // the config says Unknown.
            if (setDeviceOrientation == false || rootCanvasScaler == null || target.orientation == ScreenOrientation.Unknown)
            {
                return;
            }

            ScreenOrientation canvasState = ScreenOrientationConfig.ClampScreenOrientationType(target.orientation);

            // AutoRotation never clamps to the Portrait or Landscape that screenOrientation
            // returns, so it is always written. A fixed orientation is written only when the
            // screen is in the other family, and the autorotate flags below are copied in every
            // case.
            if (screenOrientation != canvasState)
            {
                Screen.orientation = target.orientation;
            }

            Screen.autorotateToLandscapeLeft = target.autorotateToLandscapeLeft;
            Screen.autorotateToLandscapeRight = target.autorotateToLandscapeRight;
            Screen.autorotateToPortrait = target.autorotateToPortrait;
            Screen.autorotateToPortraitUpsideDown = target.autorotateToPortraitUpsideDown;


            if (target.orientation == ScreenOrientation.AutoRotation)
            {
                ScreenOrientation deviceState = screenOrientation;
                // When auto-rotating but the current family is not allowed, the screen is forced
                // into the other family, then set back to AutoRotation so rotation continues from
                // an allowed state. The reversed variant is preferred when it is allowed and the
                // device is held that way. Example: with only autorotateToPortrait on while in
                // landscape, the screen gets Portrait, then AutoRotation.
                if (target.IsAvailableOrientation(deviceState) == false)
                {
                    if (deviceState == ScreenOrientation.Landscape)
                    {
                        if (target.autorotateToPortraitUpsideDown == true && deviceOrientation == ScreenOrientation.PortraitUpsideDown)
                        {
                            deviceState = ScreenOrientation.PortraitUpsideDown;
                        }
                        else
                        {
                            deviceState = ScreenOrientation.Portrait;
                        }

                    }
                    else
                    {
                        if (target.autorotateToLandscapeRight == true && deviceOrientation == ScreenOrientation.LandscapeRight)
                        {
                            deviceState = ScreenOrientation.LandscapeRight;
                        }
                        else
                        {
                            deviceState = ScreenOrientation.Landscape;
                        }
                    }
                    Screen.orientation = deviceState;
                    Screen.orientation = target.orientation;

                    canvasState = ScreenOrientationConfig.ClampScreenOrientationType(deviceState);
                }
            }
        }

    }
}
