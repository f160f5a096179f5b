/*
 * Moves this object along the game route in step with the music. Each frame it reads the route's
 * position and rotation at the track's musicTime plus offsetTime and writes them to the local
 * transform. Until GameTrack.Get() returns a track that has a main AudioSource and reports
 * IsInitialised, Update only retries the lookup.
 */
using UnityEngine;

	//PART OF TRACK PATH GENERATION => USED TO TRAVEL THROUGH A SPECIFIED TRACK
	[AddComponentMenu("Scripts/ZenraVik/Track/Utilities/TrackSplineFollower")]
	public class TrackSplineFollower : MonoBehaviour {
		public GameTrack gameTrack;
		public int offsetTime = 0;

		private CurvySpline theSpline;
		private AudioSource theAudio;
		
		private Vector3 currentPosition;
		private Quaternion currentRotation;

		private bool initialised = false;
		
	
		private bool Initialise()
		{
			// Overwrites any inspector-assigned gameTrack with the looked-up instance.
			gameTrack = GameTrack.Get();
			
			theAudio = gameTrack != null ? gameTrack.theMainTrack : null;

			if(gameTrack == null || theAudio == null)
			{
				if(gameTrack == null)
				{
					Debug.LogWarning("GameTrack can't be found!");
				}

				if(theAudio == null)
				{
					Debug.LogWarning("AudioSource hasn't been assigned, where in the path am I?!");
				}

			}
			else
			{
				if(gameTrack.IsInitialised)
				{
					initialised = true;
				}
			}

			return initialised;
		}

		void Start() 
		{
			Initialise();
		}
		// Update is called once per frame
		void Update () 
		{
			if(!initialised && !Initialise())
			{
				return;
			}

			gameTrack.myRoute.GetPositionAndOrientation_INGAME(offsetTime + gameTrack.musicTime, ref currentPosition, ref currentRotation);

			transform.localRotation = currentRotation;
			transform.localPosition = currentPosition;
		}
	}
