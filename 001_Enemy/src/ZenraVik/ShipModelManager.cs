/*
 * Manages a set of alternative ship models. ActivateShip switches on the model that matches a ship
 * ID, switches off every other non-null entry, and remembers the match as currentShipModel. Each
 * ShipModel caches its renderers, PlayerTrail components and Animator when activated. The manager
 * forwards visibility, trail width and animation parameters to the current model only. The manager
 * clears currentShipModel on its first Update, so ActivateShip must be called after that for the
 * choice to hold.
 */
using UnityEngine;
using ZenraVik;

namespace ZenraVik
{
    // Helper class used to describe a single model.
    [System.Serializable]
    public class ShipModel
    {
        public GameObject theHierarchy;    // root of the hierarchy that defines the model
        public ShipIDs shipID;

        /// <summary>
        /// Filled by CollectVisibles. Deactivate clears only this array, so the trails and animator
        /// stay cached.
        /// </summary>
        Renderer[] renderers;              // all visual aspects of the model
        PlayerTrail[] playerTrails;		   // collected at startup	
        Animator theAnimator;

        /// <summary>
        /// Does nothing until the Animator is initialised, so values set before then are not
        /// applied.
        /// </summary>
        public void SetAnimationFloat(string name, float amount)
        {
            if((theAnimator != null) && (theAnimator.isInitialized))
            {
                theAnimator.SetFloat(name, amount);
            }
        }    

        public void SetTrailWidth(float progressFlare01)
        {
            if (playerTrails != null)
            {
                if (playerTrails.Length > 0)
                {
                    foreach (var playerTrail in playerTrails)
                    {
                        if (playerTrail != null)
                        {
                            // The width is maxWidth * progress, capped at 0.5 + progress, and
                            // never below half the trail's base width. For widthOfTrail 2 and
                            // maxWidth 3: progress 0 gives 1, progress 0.5 gives 1, and progress 1
                            // gives 1.5.
                            playerTrail.ActiveWidth = Mathf.Max(playerTrail.widthOfTrail * 0.5f, Mathf.Min(playerTrail.maxWidth * progressFlare01, 0.5f + progressFlare01));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches the components that visibility, trail width and animation calls act on. The
        /// Animator comes from the root or, if the root has none, from the first active direct
        /// child that has one; deeper descendants are not searched.
        /// </summary>
        public void CollectVisibles()
        {
            if (theHierarchy != null)
            {
                // get all the renderer components
                renderers = theHierarchy.GetComponentsInChildren<Renderer>();
                playerTrails = theHierarchy.GetComponentsInChildren<PlayerTrail>();
                theAnimator = theHierarchy.GetComponent<Animator>();
                if(theAnimator == null)
                {
                    // look at the children
                    for(var childIt = 0; childIt < theHierarchy.transform.childCount; childIt++)
                    {
                        var child = theHierarchy.transform.GetChild(childIt);
                        if(child.gameObject.activeInHierarchy)
                        {
                            theAnimator = child.GetComponent<Animator>();
                            if(theAnimator != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError(string.Format("The ShipModel can't be initialised as there's no associated hierarchy set!"));
            }
        }

        /// <summary>
        ///  Call this to instigate the model as switched on (entered the game)
        /// </summary>
        public void Activate()
        {
            // collect visible bits
            theHierarchy.SetActive(true);
            // Collecting has to happen after SetActive(true), because GetComponentsInChildren
            // without includeInactive skips inactive objects.
            CollectVisibles();
            Show();
        }

        /// <summary>
        /// Call this to instigate the model as switched off (left the game)
        /// </summary>
        public void Deactivate()
        {
            // remove visible bits
            theHierarchy.SetActive(false);
            // Dropping the renderers means Show and Hide no longer toggle them on a deactivated
            // model. Trails stay cached.
            renderers = null;
        }

        /// <summary>
        /// Toggles the renderers' enabled flags without deactivating any objects. Null checks skip
        /// entries that were destroyed or trails that have no renderer.
        /// </summary>
        void SetVisible(bool visible)
        {
            // update vis flags for visible bits
            if (renderers != null)
            {
                foreach (var render in renderers)
                {
                    if (render != null)
                    {
                        render.enabled = visible;
                    }
                }
            }

           
            if (playerTrails != null)
            {
                if (playerTrails.Length > 0)
                {
                    foreach (var playerTrail in playerTrails)
                    { 
                        if (playerTrail != null)
                        {
                            Renderer r = playerTrail.GetRenderer();
                            if(r)
                                r.enabled = visible;
                        }
                    }
                }
            }
        }

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }
    }

    public class ShipModelManager : MonoBehaviour
    {
        public ShipModel[] shipModels;
        public ShipModel currentShipModel = null;

        /// <summary>
        /// Set on the first Update. Initialise also clears currentShipModel at that point.
        /// </summary>
        bool initialised = false;

        public bool IsInitialised()
        {
            return initialised;
        }

        void Start()
        {
            // do nothing
        }

        public void SetAnimationFloat(string name, float amount)
        {
            if(currentShipModel != null)
            {
                currentShipModel.SetAnimationFloat(name, amount);
            }
        }

        public void SetTrailWidth(float progressFlare01)
        {
            if (currentShipModel != null)
            {
                currentShipModel.SetTrailWidth(progressFlare01);
            }
        }

        public void HideShip()
        {
            if(currentShipModel != null)
            {
                currentShipModel.Hide();
            }
        }

        public void ShowShip()
        {
            if(currentShipModel != null)
            {
                currentShipModel.Show();
            }
        }

        /// <summary>
        /// Visits every non-null model, activating the match and deactivating the rest. If several
        /// models share the ID, each is activated and the last one becomes current. If none match
        /// and the current model is in the array, null is returned.
        /// </summary>
        public ShipModel ActivateShip(ShipIDs shipID)
        {
            if (shipModels != null)
            {
                foreach (var model in shipModels)
                {
                    if (model != null)
                    {
                        if (model.shipID == shipID)
                        {
                            model.Activate();
                            currentShipModel = model;
                        }
                        else
                        {
                            // Cleared so the manager stops forwarding calls to a model that is
                            // about to be switched off.
                            if (model == currentShipModel)
                            {
                                currentShipModel = null;
                            }

                            model.Deactivate();
                        }
                    }
                }
            }
            return currentShipModel;
        }

        /// <summary>
        /// Runs on the first Update. Any ship activated before this stays active but is no longer
        /// current.
        /// </summary>
        void Initialise()
        {
            initialised = true;
            currentShipModel = null;
        }

        void Update()                                                   // called on a per frame basis
        {
            if (!initialised)
            {
                Initialise();                                       
            }
        }

        /// <summary>
        /// A debugging function that logs the names of all known ships
        /// </summary>
        private void displayModels()
        {
            // A comma is added before each model once any name is listed. Models with no hierarchy
            // add no name but can still add a comma.
            string list = "All known ships: ";
            foreach(var model in shipModels)
            {
                if(list != "All known ships: ")
                {
                    list += ",";
                }

                if(model.theHierarchy != null)
                {
                    list += "   " + model.theHierarchy.name;
                }
            }
            Debug.Log(list);
        }
    }

}
