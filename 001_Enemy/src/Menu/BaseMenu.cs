using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using ZenraVik;

namespace Menu
{
    [System.Serializable]
    public class BaseMenu : MonoBehaviour
    {
        public string menuName;

        public delegate void OnMenuClosed();

        /// <summary>
        /// Static, so every menu shares one set of close callbacks; each broadcast clears the whole
        /// list after one firing.
        /// </summary>
        public static event OnMenuClosed menuClosedEvents;

        // STACK OF MENUS
        static List<BaseMenu> menuStack = null;

        // Display loading overlay once option has been selected...
        public GameObject loadingOverlay;

        // The name of this menu option to select by default
        public GameObject defaultMenuOption;

        protected PlayerMovement playerMovement;

        private bool disableInputs = false;

        /// <summary>
        /// Null until Create runs; before that MenuLog prints nothing.
        /// </summary>
        static LogAccess log = null;

        // Log
        static void MenuLog(string format, params object[] args)
        {
            if (log != null)
            {
                log.Print(format, args);
            }
        }

        public static void Create()
        {
            log = new LogAccess(Platform.GetDefaultLog(), Color.red);
        }

        /// <summary>
        /// Disabling stores the current selection so re-enabling can restore it. When nothing was
        /// stored, the event system stays disabled.
        /// </summary>
        public void DisableInputs(bool disable)
        {
            disableInputs = disable;

            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null)
            {
                // Event system may not be attached to this menu object, 
                // it might be attached to an adjacent parent
                eventSystem = transform.parent.GetComponentInChildren<EventSystem>();
            }

            if (eventSystem != null)
            {
                if (disable == true)
                {
                    // Store the currently selected gameobject and then clear the selection
                    lastActiveMenuItem = eventSystem.currentSelectedGameObject;
                    eventSystem.enabled = false;
                }
                else
                {
                    // If we have a currently selected gameobject, then re-select that button
                    if (lastActiveMenuItem != null)
                    {
                        eventSystem.SetSelectedGameObject( lastActiveMenuItem );
                        lastActiveMenuItem = null;

                        eventSystem.enabled = true;
                    }
                }
            }
        }
        

        // DEBUG
        public static void DisplayStack()
        {
            MenuLog("------------------------");
            if (menuStack != null && menuStack.Count > 0)
            {
                for (int i = menuStack.Count - 1; i >= 0; i--)
                {
                    MenuLog(string.Format("  - MENU: {0}", menuStack[i].name));
                }
            }
            MenuLog("------------------------");
        }

        /// <summary>
        /// Destroyed menus compare equal to null in Unity, so entries from unloaded scenes are
        /// dropped, walking backwards so RemoveAt does not shift unvisited indexes.
        /// </summary>
        public static void ClearMissingMenus()
        {
            if (menuStack != null && menuStack.Count > 0)
            {
                int index = menuStack.Count - 1;

                for (int i = index; i >= 0; i--)
                {
                    if (menuStack[i] == null)
                    {
                        menuStack.RemoveAt(i);
                    }
                }
            }
        }

        // STACK OPERATIONS
        static void Push(BaseMenu menuObject)
        {
            if (menuStack == null)
            {
                menuStack = new List<BaseMenu>();
            }
            menuStack.Add(menuObject);

            // Clear any previously pressed controls
            Platform.ResetControllers();
        }

        static BaseMenu Top()
        {
            BaseMenu theMenu = null;
            if (menuStack != null && menuStack.Count > 0)
            {
                theMenu = menuStack[menuStack.Count - 1];
            }
            return theMenu;
        }

        /// <summary>
        /// Returns null and does nothing on an empty stack. Otherwise it deactivates the top menu
        /// and fires and clears the close callbacks.
        /// </summary>
        protected static BaseMenu Pop()
        {
            BaseMenu theMenu = Top();
            if (theMenu)
            {
                // another menu on the stack and we can go back to it...
                menuStack.Remove(theMenu);
                theMenu.gameObject.SetActive(false);

                // Broadcast to all
                if (menuClosedEvents != null)
                {
                    menuClosedEvents();

                    // Clear all events
                    menuClosedEvents = null;
                }
                // Clear any previously pressed controls
                Platform.ResetControllers();
            }
            return theMenu;
        }

        /// <summary>
        /// Needs at least two entries and a live previous menu; a single menu on the stack can
        /// never go back.
        /// </summary>
        public static bool MENU_CanGoBack()
        {
            bool canGoBack = false;

            if (menuStack != null && menuStack.Count > 1)
            {
                BaseMenu backMenu = menuStack[ menuStack.Count - 2 ];
                if (backMenu != null)
                {
                    canGoBack = true;
                }
            }
            return canGoBack;
        }

        /// <summary>
        /// Unlike MENU_CanGoBack, this may return a destroyed entry, so callers should test the
        /// result.
        /// </summary>
        public static BaseMenu MENU_GetPrevious()
        {
            BaseMenu backMenu = null;
            if (menuStack != null && menuStack.Count > 1)
            {
                backMenu = menuStack[menuStack.Count - 2];
            }
            return backMenu;
        }

        /// <summary>
        /// The previous menu is activated before Pop deactivates the current one, so some menu
        /// stays active throughout.
        /// </summary>
        public static void MENU_BackToPrevious()
        {
            if (MENU_CanGoBack())
            {
                // Get the previous menu (if any), enable it again, and pop off the current item...
                BaseMenu previousMenu = menuStack[menuStack.Count - 2];
                if (previousMenu != null)
                {
                    previousMenu.gameObject.SetActive(true);
                    Pop();
                }
            }
        }

        public virtual void BackToPrevious()
        {
            if (MENU_CanGoBack())
            {
                disableInputs = false;
                gameObject.SetActive(false);
                // MENU_BackToPrevious already fires the close callbacks through Pop, so the
                // broadcast below only runs if new callbacks were added in between.
                MENU_BackToPrevious();

                // Broadcast to all
                if (menuClosedEvents != null)
                {
                    menuClosedEvents();

                    // Clear all events
                    menuClosedEvents = null;
                }
            }
        }

        public virtual void Disable()
        {
            gameObject.SetActive(false);
            // Broadcast to all
            if (menuClosedEvents != null)
            {
                menuClosedEvents();

                // Clear all events
                menuClosedEvents = null;
            }
        }

        /// <summary>
        /// The menu is deactivated and the callbacks fire before Pop, which then deactivates the
        /// same top entry again.
        /// </summary>
        public virtual void Dismiss()
        {
            // Enable inputs for the next menu on the stack...
            disableInputs = false;

            // Disable this menu
            Disable();

            // Pop it off the stack to the previous menu
            Pop();
        }

        /// <summary>
        /// The current menu is disabled but stays on the stack, so back navigation can return to
        /// it.
        /// </summary>
        public virtual void SelectOption(BaseMenu newMenu)
        {
            // Turn off the current menu
            Disable();

            if (newMenu != null)
            {
                // Push the new menu into the stack and enable it ...
                Push(newMenu);
                newMenu.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// With no argument every menu is removed; with one, only entries equal to it. Afterwards
        /// the new top, if any, is reactivated.
        /// </summary>
        public static void MENU_RemoveAll(BaseMenu menuToRemove = null)
        {
            BaseMenu menu = null;
            if (menuStack != null && menuStack.Count > 0)
            {
                for( int i = menuStack.Count - 1; i >= 0; i-- )
                {
                    menu = menuStack[i];
                    if (menuToRemove == null || (menuToRemove != null && menu == menuToRemove))
                    {
                        menu.gameObject.SetActive(false);
                        menuStack.RemoveAt(i);
                    }
                }

                BaseMenu theMenu = Top();
                if (theMenu != null)
                {
                    theMenu.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Callbacks added here fire once, on the next Pop, Disable or BackToPrevious of any menu,
        /// not only this one.
        /// </summary>
        public static void StartNewMenu(BaseMenu newMenu, OnMenuClosed onClosedCallback = null)
        {
            // Turn off the current menu (if there is one..)
            BaseMenu theMenu = Top();
            if (theMenu)
            {
                theMenu.Disable();
            }

            // Push the new menu into the stack and enable it ...
            Push(newMenu);
            newMenu.gameObject.SetActive(true);

            if (onClosedCallback != null)
            {
                // Register with the menu closed event - very ugly syntax here, but does work...
                menuClosedEvents += onClosedCallback;
            }
        }

        /// <summary>
        /// Clearing dead entries first means a menu left over from a previous scene can't make this
        /// one think the stack is already started.
        /// </summary>
        public virtual void Awake()
        {
            // Enable inputs to start with
            disableInputs = false;

            ClearMissingMenus();

            levelLoadRequested = false;

            //--------------
            // INITIALISATION
            //--------------

            // If we haven't got any other menus in the stack, this is the first one, so start-up the stack now...
            if (BaseMenu.Top() == null)
            {
                // Only the first menu to wake with an empty stack becomes the root; later menus
                // wait for StartNewMenu or SelectOption.
                BaseMenu.StartNewMenu(this);
            }
        }

        public virtual void Start()
        {
            playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);

            // Enable inputs to start with
            disableInputs = false;

            // Reset the menu selection
            PingMenuOptions();
        }


        GameObject lastActiveMenuItem = null;

        private int resetFrame = 0;
        /// <summary>
        /// The system is briefly disabled so SetSelectedGameObject applies without the usual
        /// selection events.
        /// </summary>
        void PingMenuOptions()
        {
            // Reset menu targets to the first option - in case people abandon menus while they're playing...
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null)
            {
                // Event system may not be attached to this menu object, 
                // it might be attached to an adjacent parent
                eventSystem = transform.parent.GetComponentInChildren<EventSystem>();
            }

            if (eventSystem != null)
            {
                // Make sure we are enabled...ping the selection...then disable
                if (eventSystem.enabled == false)
                {
                    eventSystem.enabled = true;
                }

                eventSystem.enabled = false;
                eventSystem.SetSelectedGameObject(defaultMenuOption);
                eventSystem.enabled = true;
            }
        }

        public virtual void OnEnable()
        {
            // Find the player movement component, so we can control the player with controllers
            playerMovement = PlayerMovement.FindPlayerMovement(PlayerNumber.playerOne);

            // The default option is selected again five Update calls after enabling, giving the
            // layout time to settle before the selection is forced.
            resetFrame = 5;
            Controller thePlayer1Controller = Platform.GetPlayer1Controller();
            if (thePlayer1Controller != null)
            {
                // All zero motor values stop any rumble left over from gameplay.
                thePlayer1Controller.Vibrate(0, 0, 0, 0);
            }
        }

        AsyncOperation theLoadingAsyncOp = null;
        private bool levelLoadRequested = false;
        string levelToLoad = "";

        // Update is called once per frame
        public virtual void Update()
        {
            //-------------
            // SCENE LOADING TRIGGERED AFTER ITEM HAS BEEN SET, BUT A FRAME HAS BEEN RENDERED FIRST
            //------------
            
            if (levelLoadRequested == true)
            {
                // Get rid of the menu, and start loading the scene
                gameObject.SetActive(false);
                if (loadingOverlay != null)
                {
                    loadingOverlay.SetActive(true);
                    // Trigger change to the loading screen phase
                    Platform.SetCurrentPhase(GamePhase.loadingScreen);
                }

                levelLoadRequested = false;
                // levelLoadRequested is cleared before the load starts, so the load is only
                // requested once even if this object is reactivated.
                theLoadingAsyncOp = SceneManager.LoadSceneAsync(levelToLoad);

                // Unfreeze the game
                Platform.UnfreezeGame();

                if (loadingOverlay != null)
                {
                    LoadingScreen loadingScreen = loadingOverlay.GetComponent<LoadingScreen>();
                    if (loadingScreen != null)
                    {
                        // Initialise the loading screen - passing it the async op so it can monitor progress...
                        loadingScreen.Initialise(theLoadingAsyncOp);
                    }
                }

                // Pop off the stack, we dont need this any more
                Pop();
            }


            // On first frame of menu selection, select the first item
            if (resetFrame > 0)
            {
                resetFrame -= 1;
                if (resetFrame == 0)
                {
                    PingMenuOptions();
                }
            }

            // Just double check there is something selected !
            if (disableInputs == false)
            { 
                EventSystem eventSystem = GetComponent<EventSystem>();
                if (eventSystem == null)
                {
                    // Event system may not be attached to this menu object, 
                    // it might be attached to an adjacent parent
                    eventSystem = transform.parent.GetComponentInChildren<EventSystem>();
                }

                if (eventSystem != null)
                {
                    // Make sure it is enabled
                    if (eventSystem.enabled == false)
                    {
                        eventSystem.enabled = true;
                    }

                    // If we somehow have no selection, select the first item...
                    if (eventSystem.currentSelectedGameObject == null)
                    {
                        eventSystem.enabled = false;
                        eventSystem.SetSelectedGameObject(defaultMenuOption);
                        eventSystem.enabled = true;
                    }
                }
            }

            Controller playerController = null;
            // Back navigation only works once a player movement component has been found for
            // player one.
            if ((bool)playerMovement)
            {
                playerController = Platform.GetPlayer1Controller();

                // Check for back button...see if we can go back...
                if (playerController != null && playerController.BackReleased)
                {
                    if (MENU_CanGoBack())
                    {
                        gameObject.SetActive(false);
                        MENU_BackToPrevious();
                        // Resetting the controller stops the same back release from also closing
                        // the previous menu next frame.
                        playerController.Reset();
                    }
                }
            }
        }

        // SEQUENCES
        public virtual AsyncOperation SelectSceneWithReturn(string sceneName)
        {
            theLoadingAsyncOp = null;

            // If the user is on the track, we can trigger the loading of the scene during the screen update so it's not glitchy...
            // must be on the track so there is a game track object triggering reload detection!
            GameTrack theTrack = GameTrack.Get();

            if (theTrack)
            {
                // Freeze the game and indicate that a reload is taking place - this will display the reload cube until the scene is loaded...
                theTrack.ReloadInProgress();
                levelToLoad = sceneName;
                levelLoadRequested = true;
            }
            // Else, do it straight away as there's nothing to process on a frame by frame basis
            else
            {
                theLoadingAsyncOp = SceneManager.LoadSceneAsync(sceneName);
            }

            // Unfreeze the game
            Platform.UnfreezeGame();

            return theLoadingAsyncOp;
        }

        public virtual void SelectScene(string sceneName)
        {
            SelectSceneWithReturn(sceneName);
        }

        public virtual void ReloadScene()
        {
            // Reloads the current scene (can be used for attract mode or during menu selection)
            Scene activeScene = SceneManager.GetActiveScene();

            SelectScene( activeScene.name );
        }

        public virtual void ExitApplication()
        {
            Platform.Quit();
        }


        //-------------
        // MUSIC
        //-------------
        public void PauseTrack()
        {
            GameTrack theTrack = GameTrack.Get();
            Settings theSettings = Settings.Get();

            // Both pausing and resuming need a track and the pauseMenu setting; without either,
            // the music keeps playing.
            if (theTrack && theSettings.menuSettings.pauseMenu)
            {
                theTrack.PauseTrack(false);
            }
        }

        public void ResumeTrack()
        {
            GameTrack theTrack = GameTrack.Get();
            Settings theSettings = Settings.Get();

            if (theTrack && theSettings.menuSettings.pauseMenu)
            {
                theTrack.ResumeTrack(false);
            }
        }

        public void TurnOffMenuInputs()
        {
            // Looks up the input module under the parent, so it throws if this menu has no parent
            // transform.
            ZenraVikInputModule zenraVikInputModule = transform.parent.GetComponentInChildren<ZenraVikInputModule>();
            if (zenraVikInputModule != null)
            {
                zenraVikInputModule.enabled = false;
            }
        }

        public void TurnOnMenuInputs()
        {
            ZenraVikInputModule zenraVikInputModule = transform.parent.GetComponentInChildren<ZenraVikInputModule>();
            if (zenraVikInputModule != null)
            {
                zenraVikInputModule.enabled = true;
            }
        }
    }
}
