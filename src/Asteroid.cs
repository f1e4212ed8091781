using System;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.ObjectControlCommand;
using UnityEngine.Rendering.Universal;
using Assets.Scripts;
using System.Security.Cryptography.X509Certificates;

// Class containing all functions for controlling a single asteroid
// We can have multiple asteroid clones in the game at once and each one is a separate instance of this class

   public class Asteroid : SpaceObject
   {
      [SerializeField] private Sprite[] SpriteList;
      SpriteRenderer mySR;
      float TimeNextZoneCheck;
      public int NumberSmallChildrenDestroyed;
      public int AncestorSpaceObjectId;
      public GameObject DeathSoundPrefab;
      public Transform HealthTagPosition;
      public GameObject HealthTagPrefab;
      Nametag HealthTag;
      GameObject HealthTagParentGameObject;
      public  float TimeAsteroidDestroyed { get; private set; }
      float TimeForNextHealthTagUpdate;

   void Awake()
      {
         myRB = GetComponent<Rigidbody2D>();
         mySR = GetComponent<SpriteRenderer>();
         destructible = true;
         shield = 0;
          myType =  SpaceObjectType.Asteroid;
         SpaceObjectAwake();
         TimeNextZoneCheck = Time.fixedTime;
         SoundPlayed = true;
         // This overwrites the Time.fixedTime set above, so the first zone check is always due at
         // once.
         TimeNextZoneCheck = 0;
         myAS = GetComponent<AudioSource>();
         myAS.spatialBlend = 1f;
      }

      void Start()
      {
         SpaceObjectStart();

         HealthTagParentGameObject = Instantiate(HealthTagPrefab, HealthTagPosition.position, Quaternion.identity);
         HealthTagParentGameObject.SetActive(false);

         if (SpriteList.Length > 0)
         {
            mySR.sprite = SpriteList[UnityEngine.Random.Range(0, SpriteList.Length)];
         }
         else
         {
            LogHandler.LogError("No sprites in the Asteroid Sprite List for " + gameObject.name);
         }
      }

      void Update()
      {
         location = transform.position;
         angle = transform.rotation.eulerAngles.z;

         SpaceObjectUpdate();
      }

      void FixedUpdate()
      {
         // Uhh oh a moving asteroid get off course due to drag will try to turn off the bounciness here
         if (myRB.drag > 0)
         {
            float currentVelocityMagSqr = GetVelocity().sqrMagnitude;

            // Squared limit is the magnitude of a vector whose two axes are both at the per-axis
            // maximum, so sqrMagnitude can be compared without a square root. For example, a
            // per-axis max of 3 gives 3*3 + 3*3 = 18.
            float maxVelocityMagSqr = GameParameters.AsteroidMaxVelocityPerAxis * GameParameters.AsteroidMaxVelocityPerAxis + GameParameters.AsteroidMaxVelocityPerAxis * GameParameters.AsteroidMaxVelocityPerAxis;

            if (currentVelocityMagSqr <= maxVelocityMagSqr)
            {
               // this means we slowed back down to a normal velocity, so turn the drag off again
               LogHandler.Log($"Shutting off drag on Asteroid that was bounced and now at normal velocity {SpaceObjectId}");

               // Drag is only cleared once speed is back within the range random placement can
               // produce. Leaving it on would keep slowing a normally moving asteroid.
               myRB.drag = 0;
               myRB.angularDrag = 0;
            }
         }
      }

      public void LateUpdate()
      {
          // place the health tag on top. Since the health and the asteroid are separate objects and as the asteroid gets moved around
         // the health tag needs to move too

         if (HealthTagParentGameObject != null && HealthTagPosition != null && gameObject.activeSelf == true)
         {
            HealthTagParentGameObject.SetActive(GameController.DisplayHealth && gameController.GameStarted == true);

            if (GameController.DisplayHealth == true  && gameController.GameStarted == true)
            {
               // The tag is a separate root object, so it is moved to the anchor each frame. The
               // anchor's local offset is added to the parent position so the tag does not inherit
               // the asteroid's rotation.
               HealthTagParentGameObject.transform.position = HealthTagPosition.parent.transform.position + HealthTagPosition.transform.localPosition;
               // A fixed z of -5 keeps the tag in front of the sprite.
               HealthTagParentGameObject.transform.position = new Vector3(HealthTagParentGameObject.transform.position.x, HealthTagParentGameObject.transform.position.y, -5);
               HealthTagParentGameObject.transform.rotation = Quaternion.identity;
               HealthTagPosition.transform.rotation = Quaternion.identity;
               
               if(HealthTag == null)
               {
                  HealthTag = HealthTagParentGameObject.GetComponent<Nametag>();
               }

               // The text is refreshed at most once per second of fixed time. It is only assigned
               // when it differs, so the TextMeshPro mesh is not rebuilt every time.
               if (Time.fixedTime >= TimeForNextHealthTagUpdate)
               {
                  TimeForNextHealthTagUpdate = Time.fixedTime + 1f;
                  string NewString = string.Format("ID:{0}", SpaceObjectId);
                  if (NewString != HealthTag.myText.text)
                  {
                     HealthTag.myText.text = NewString;
                  }
               }
            }
         }
      }

      public void OnDestroy()
      {
         if (GameController.PauseGame == false)
         {
            LogHandler.Log($"OnDestroy Asteroid {SpaceObjectId}");
         }

         if (HealthTagParentGameObject != null)
         {
            Destroy(HealthTagParentGameObject);
         }
      }

      void OnCollisionEnter2D(Collision2D collision)
      {
      }

      public void DestroyThisAsteroid(bool fullyDestroy)
      {
         // Respawn and slot reuse in PlaceAnAsteroid both measure their delays from this time.
         TimeAsteroidDestroyed = Time.fixedTime;

         if (fullyDestroy == true)
         {
            if (GameController.PauseGame == false)
            {
               LogHandler.Log($"Fully destroy asteroid {SpaceObjectId}");
            }

            // A full destroy removes the object, while the branch below only deactivates it. A
            // deactivated asteroid keeps its slot, so RespawnAsteroid can bring it back.
            DestroySpaceObject(SpaceObjectId, -3);
         }
         else
         {
            // more of a half destroy, just disappear, but keep it in the game in the background
            if (gameObject.activeSelf == true)
            {
               SpawnDeathSound();

               ActivateSpaceObject(false);
               if (HealthTagParentGameObject != null)
               {
                  HealthTagParentGameObject.SetActive(false);
               }
            }
         }
      }

      public static void DestroyAllAsteroids()
      {
         // Asteroids take the contiguous id range [AsteroidStartIndex, AsteroidStartIndex +
         // MaxAsteroids) in AllSpaceGameObjects.
         for (int SpaceObjectId = GameParameters.AsteroidStartIndex; SpaceObjectId < GameParameters.MaxAsteroids + GameParameters.AsteroidStartIndex; SpaceObjectId++)
         {
            try
            {
               if (gameController.AllSpaceGameObjects[SpaceObjectId] != null)
               {
                  if (gameController.AllSpaceGameObjects[SpaceObjectId].gameObject != null)
                  {
                     Destroy(gameController.AllSpaceGameObjects[SpaceObjectId].gameObject);
                  }
               }
               // The slot is cleared even when the object was already gone, and the catch does the
               // same, so no stale reference survives a failure.
               gameController.AllSpaceGameObjects[SpaceObjectId] = null;
            }
            catch (System.Exception e)
            {
               LogHandler.Log($"Failed to Destroy Asteroid {SpaceObjectId} {e}");
               gameController.AllSpaceGameObjects[SpaceObjectId] = null;
            }

         }
      }

      public void RespawnAsteroid()
      {
         // Respawning only applies to half-destroyed, inactive asteroids.
         if (gameObject.activeSelf == true)
         {
            return;
         }

         LogHandler.Log($"RespawnAsteroid {SpaceObjectId}");

         if (Time.fixedTime > TimeAsteroidDestroyed + GameParameters.TimeBetweenAsteroidRespawn)
         {
            // The spawn info index is relative to the asteroid range. For example, with a start
            // index of 100, id 105 reads entry 5.
            SpaceObjedctStatusClass asteroid = gameController.AllAsteroidsSpawnInfo[SpaceObjectId - GameParameters.AsteroidStartIndex];

            if (asteroid != null)
            {
               // A spawn point inside the red zone is dropped for good, so later calls stop
               // retrying it.
               if (IsInsideRedZone(asteroid.Position, 0))
               {
                  // Get rid of the asteroid spawn so no more respawn attempts
                  gameController.AllAsteroidsSpawnInfo[SpaceObjectId - GameParameters.AsteroidStartIndex] = null;
               }
               else
               {
                  ActivateSpaceObject(true);
                  SetPosition(asteroid.Position);
                  // While paused, asteroids come back motionless so they match PauseAll.
                  SetSpin(GameController.PauseGame ? 0 : asteroid.Spin);
                  SetVelocity(GameController.PauseGame ? Vector2.zero : asteroid.Velocity);
                  SetHealth(asteroid.Health);
                // Reset the number of small chunks destroyed as well
                NumberSmallChildrenDestroyed = 0;
                  SoundPlayed = false;

                  LogHandler.Log($"XL Asteroid Respawned {SpaceObjectId}");
               }
            }
         }
      }

      public static void PlaceAnAsteroid(AsteroidType asteroidType, Vector2 position, int SpaceObjectId, bool SaveSpawnInfo, bool createRandom, int ancestorSpaceObjectId = -1, int randomSeedOffset = 0)
      {
         PlaceAnAsteroid(new SpaceObjedctStatusClass(SpaceObjectId, position, Vector2.one, 0, Vector2.zero, 0f, SpaceObjedctStatusClass.AsteroidState.Active, asteroidType, ancestorSpaceObjectId), SaveSpawnInfo, createRandom, randomSeedOffset);
      }

      public static void PlaceAnAsteroid(SpaceObjedctStatusClass asteroidInfo, bool SaveSpawnInfo = false, bool createRandom = false, int randomSeedOffset = 0)
      {
         int SpaceObjectId = asteroidInfo.SpaceObjectId;
         AsteroidType asteroidType = asteroidInfo.asteroidType;
         Vector2 position = asteroidInfo.Position;
         int AncestorSpaceObjectId = asteroidInfo.AncestorSpaceObjectId;

         // Note that max asteroid size should definitely be used up before we even get here, but it is possible that server or client have made more during run
         // so just always destory and remake
         if (SpaceObjectId < 0)
         {
            bool FoundFreeAsteroidSpot = false;
            // The search starts after the initial asteroids, so only extra slots are ever reused.
            // The initial ones stay tied to their spawn info.
            for (int i = GameParameters.AsteroidsInitialNumberOf; i < GameParameters.MaxAsteroids; i++) {
               SpaceObjectId = i + GameParameters.AsteroidStartIndex;
               var ast = (Asteroid)gameController.AllSpaceGameObjects[SpaceObjectId];
               if (ast != null)
               {
                  // only reuse the ones that have not been destroyed and have been long enough
                  if(ast.gameObject.activeSelf == false && Time.fixedTime >= ast.TimeAsteroidDestroyed + GameParameters.TimeToSyncDeadAsteroidsForAfterDestruction)
                  {
                     FoundFreeAsteroidSpot = true;
                     break;
                  }
               }
            }
            // When no slot qualifies, nothing is placed.
            if (FoundFreeAsteroidSpot == false)
            {
               LogHandler.LogError("Ran out of room for asteroids! ");
               return;
            }
         }

         // An empty slot counts as AsteroidNone.
         AsteroidType currentType = (gameController.AllSpaceGameObjects[SpaceObjectId] != null) ? gameController.AllSpaceGameObjects[SpaceObjectId].asteroidType : AsteroidType.AsteroidNone;

         // A non-XL asteroid in the target slot is fully destroyed before the new instance is put
         // there. An XL one in that slot is not destroyed here.
         if (currentType != AsteroidType.AsteroidXL && currentType != AsteroidType.AsteroidNone)
         {
            var asteroid = (Asteroid)gameController.AllSpaceGameObjects[SpaceObjectId];
            asteroid.DestroyThisAsteroid(true);
         }

         // Create asteroid from prefab
         int PrefabIndexId = (int)asteroidType;
         Asteroid newAsteroid = Instantiate(gameController.AsteroidPrefabs[PrefabIndexId]).GetComponent<Asteroid>();
         newAsteroid.SpaceObjectId = SpaceObjectId;
         newAsteroid.SetHealth(GameParameters.AsteroidHealthBySize[PrefabIndexId]);
         newAsteroid.asteroidType = asteroidType;
         newAsteroid.myType = SpaceObjectType.Asteroid;

         // Set asteroid here is someplace Server wants it instead of respawn
         newAsteroid.SetScale(asteroidInfo.Scale);
         newAsteroid.SetSpin(GameController.PauseGame ? 0 : asteroidInfo.Spin);
         newAsteroid.SetVelocity(GameController.PauseGame ? Vector2.zero : asteroidInfo.Velocity);
         newAsteroid.SetPosition(position);
         newAsteroid.SoundPlayed = false;
         // An XL asteroid is its own ancestor, and every smaller piece inherits the XL id. That id
         // feeds the random seed below.
         newAsteroid.AncestorSpaceObjectId = (asteroidType == AsteroidType.AsteroidXL) ? SpaceObjectId : AncestorSpaceObjectId;

         if (asteroidType == AsteroidType.AsteroidXL)
         {
            newAsteroid.NumberSmallChildrenDestroyed = 0;
         }

         gameController.AllSpaceGameObjects[SpaceObjectId] = newAsteroid;
         newAsteroid.ActivateSpaceObject(true);

         // This is then placed on the client to create the asteroid when the server says to
         if (createRandom)
         {
            // Dont have to put in sync problems if ancestory is not XL, only XL will be copied as spawn info
            if(asteroidType != AsteroidType.AsteroidXL)
            {
               // Seeding from the shared seed, ancestor, type and offset makes server and clients
               // compute the same scale, spin and velocity for a fragment without sending them.
               // Pieces that share a type and ancestor need distinct offsets, or they come out
               // identical.
               UnityEngine.Random.InitState(GameController.RandomGeneratorSeed + AncestorSpaceObjectId + PrefabIndexId + randomSeedOffset);
            }


            // for non-XL asteroids, with a random spin and velocity. All random based on random number generator for this #
            float scale = 0;
            // The integer Range overload excludes its maximum. For example, a small asteroid gets
            // a whole-number scale of 5 to 7.
            switch (asteroidType)
            {
               case (AsteroidType.AsteroidSmall):
                  scale = UnityEngine.Random.Range(5, 8);
                  break;
               case (AsteroidType.AsteroidMedium):
                  scale = UnityEngine.Random.Range(8, 12);
                  break;
               case (AsteroidType.AsteroidLarge):
                  scale = UnityEngine.Random.Range(12, 15);
                  break;
               case (AsteroidType.AsteroidXL):
                  scale = UnityEngine.Random.Range(15, 20);
                  break;
               case (AsteroidType.AsteroidNone):
                  // Not possible. left here to quiet compiler
                  break;
            }

            float AsteroidspinMaxAbs = 100;
            float spin = UnityEngine.Random.Range(-AsteroidspinMaxAbs, AsteroidspinMaxAbs);
            Vector2 scaleVec = new Vector2(scale, scale);
            Vector2 vel = new Vector2(UnityEngine.Random.Range(-GameParameters.AsteroidMaxVelocityPerAxis,
                                                          GameParameters.AsteroidMaxVelocityPerAxis),
                                      UnityEngine.Random.Range(-GameParameters.AsteroidMaxVelocityPerAxis,
                                                          GameParameters.AsteroidMaxVelocityPerAxis));
            // The random values are still drawn while paused, so the random sequence stays the
            // same on every machine.
            newAsteroid.SetSpin(GameController.PauseGame ? 0 : spin);
            newAsteroid.SetVelocity(GameController.PauseGame ? Vector2.zero : vel);
            newAsteroid.SetScale(scaleVec);
         }

         newAsteroid.HasBeenActive = true; // to make sure it syncs if server hasnt' sent spin and velocity yet

         if (SaveSpawnInfo == true)
         {
            // The record is always saved as XL with ancestor -1, whatever type was placed. Only XL
            // spawns are meant to be respawned from this table.
            gameController.AllAsteroidsSpawnInfo[SpaceObjectId - GameParameters.AsteroidStartIndex] = new SpaceObjedctStatusClass(SpaceObjectId,
                                                                                                                                  position,
                                                                                                                                  newAsteroid.GetScale(),
                                                                                                                                  newAsteroid.GetSpin(),
                                                                                                                                  newAsteroid.GetVelocity(),
                                                                                                                                  GameParameters.AsteroidHealthBySize[PrefabIndexId],
                                                                                                                                  SpaceObjedctStatusClass.AsteroidState.Active,
                                                                                                                                  AsteroidType.AsteroidXL,
                                                                                                                                  -1
                 );

            // Deactivating because there is only 1 instance of asteroid for server, but many for clients, all instiated on first time sync.  When
            // clients first sync data, set them as active.
            newAsteroid.ActivateSpaceObject(false);
         }
      }

      public static void PauseAll(bool pause)
      {
         LogHandler.Log($"Asteroid.PauseAll {pause}");

         // This loops over the same asteroid id range as DestroyAllAsteroids.
         for (int i = 0; i < GameParameters.MaxAsteroids; i++)
         {
            int SpaceObjectId = i + GameParameters.AsteroidStartIndex;

            SpaceObject asteroid = gameController.AllSpaceGameObjects[SpaceObjectId];

            if (asteroid != null)
            {
               if (pause == true)
               {
                  // Stop asteroid moving
                  asteroid.SetVelocity(Vector2.zero);
                  asteroid.SetSpin(0);

               }
               else
               {
                  // Start the spinning asteroids back up
                  asteroid.SetSpin(UnityEngine.Random.Range(-100, 100));

                  Vector2 vel = new Vector2(UnityEngine.Random.Range(-GameParameters.AsteroidMaxVelocityPerAxis,
                                                               GameParameters.AsteroidMaxVelocityPerAxis),
                                          UnityEngine.Random.Range(-GameParameters.AsteroidMaxVelocityPerAxis,
                                                               GameParameters.AsteroidMaxVelocityPerAxis));

                  asteroid.SetVelocity(vel);
               }
            }
         }
      }

      public override void SpawnDeathSound(string explosion= null)
      {
         // When the type is AsteroidNone, no explosion is spawned.
         if (asteroidType != AsteroidType.AsteroidNone) // this can happen when lots of small asteroids some time destory the parent asteroid before it dies
         {
            GameObject deathSound = Instantiate(gameController.AsteroidExplosionPrefab, transform.position, Quaternion.identity, null);

            int index = (int)asteroidType;
            float scale = 2;
            float speed = 1;

            // Indexes outside the table fall back to scale 2 and speed 1.
            if (index < 0 || index >= GameParameters.AsteroidExplosionScaleBySize.Length)
            {
               LogHandler.LogWarning("Asteroid type not in explosion scale array. Using default scale.");
            }
            else
            {
               scale = GameParameters.AsteroidExplosionScaleBySize[index];
            }

            if (index < 0 || index >= GameParameters.AsteroidExplosionSpeedBySize.Length)
            {
               LogHandler.LogWarning("Asteroid type not in explosion speed array. Using default speed.");
            }
            else
            {
               speed = GameParameters.AsteroidExplosionSpeedBySize[index];
            }

            deathSound.transform.localScale = new Vector3(scale, scale, scale);
            AudioClip sound = SoundsLibrary.Instance.AsteroidExplosionSound;

            DeathSound deathSoundHandler = deathSound.GetComponent<DeathSound>();
            if (deathSoundHandler != null)
            {
               deathSoundHandler.animationSpeed = speed;
               deathSoundHandler.PlaySound(sound);
               deathSoundHandler.PlayAnim("AsteroidExplosion");
            }
         }
      }

      protected override void OnActivate(bool activate)
      {
         // destroyed by client is used only for accounting for the asteroid not being disabled when the ship hits it, because the ship is disabled instead.
         // that way the sounds and effects are played on both ship and asteroid. However, when the asteroid returns to the game and the sync happens
         // it does not trigger the flags to turn back onthat were set in the collision. So gotta reset them here.
         if(activate == true && DestroyedByClient == true)
         {
            LogHandler.LogWarning($"Resetting DestroyedByClient flag aseteroid {SpaceObjectId}");
            DestroyedByClient = false;
         }
      }

      public override void PlayCollisionSound(bool bounceCollision)
      {
         // No sound is played while the AudioSource is disabled.
         if(myAS.enabled == false )
         {
            LogHandler.Log($"Trying to play hit sound for disabled asteroid {SpaceObjectId}");
            return;
         }

         myAS.pitch = 1;
         myAS.PlayOneShot(bounceCollision == true ? SoundsLibrary.Instance.BuffBounceSound : SoundsLibrary.Instance.ShipCollideAsteroid, PersistentData.VolumeLevel);
      }
   }
