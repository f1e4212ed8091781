/*
 * Steers one AI-controlled ship by turning game state into control flags: rotate left or right,
 * thrust, reverse, boost and fire. Each behavior method finds its goal's bearing the same way. It
 * takes the goal's world angle from Atan2, subtracts ship.GetRotation() and wraps the result into
 * 0..360, where 90 is dead ahead; it then turns left above a small band around 90 and right below
 * it. Detection methods scan a circle with Physics2D.OverlapCircleAll, or cast forward rays, and
 * return the nearest suitable ship, asteroid, crystal, buff, freighter or sound source, skipping
 * any inside the red zone. Many detectors and behaviors overwrite the shared
 * DistanceToTargetSquared, so its value comes from whichever of them wrote it last. DynamicType
 * and PlayerKiller, rolled once in the constructor, and AISubtypeSelection decide which search,
 * targeting and detection variants apply.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    class AiStateMachineHandler
    {
        /// <summary>
        /// Named states for the AI; currentState stores one of them.
        /// </summary>
        enum AIState
        {
            Searching,
            Fleeing,
            TrackingTarget,
            Mining,
            CollectingCrystals,
            ReturningFromRedZone,
            HeadTowardsSafeZone,
            CollectBuff,
        }

        /// <summary>
        /// Personality subtypes. The chosen one fixes the search behavior for Hunter, Tactical,
        /// Joyride and Defender, and the targeting style for Hunter and Tactical. It also picks the
        /// flee threshold for Evader and Hunter, and a shorter ship-detection radius for Miner and
        /// Joyride.
        /// </summary>
        enum AISubtypes
        {
            Default,
            Hunter,
            Evader,
            Miner,
            Tactical,
            ZoneSentry,
            Joyride,
            Defender,
        }
        /// <summary>
        /// Side to swerve toward when DetectObstacle finds something ahead. With None, TakeCover
        /// and ZoneSentryBehavior set no turn, while ReturnToSafeZone treats anything but Left as
        /// right.
        /// </summary>
        enum ObstacleAvoidanceDirections
        {
            None,
            Left,
            Right,
        }
        /// <summary>
        /// Search strategies. None marks "not chosen yet", so the random pick in
        /// SearchBehaviorSelection starts at index 1 to skip it.
        /// </summary>
        enum SearchBehavior
        {
            None,
            Random,
            GoToPoint,
            WideRangeSearch,
            ShortRangeSearch,
            SafeZoneCenterSearch,
            AudioSearch,
            DefenderSearch,
        }
        /// <summary>
        /// Approach styles; as with SearchBehavior, None is left out of the random pick, which
        /// therefore yields Straight or Flank.
        /// </summary>
        enum TargetBehaviors
        {
            None,
            Straight,
            Flank,
        }

        AIState currentState;
        /// <summary>
        /// Position of the sound AudioSearch is chasing; Vector3.zero means no target, and
        /// AudioSearch resets it to zero on arrival.
        /// </summary>
        Vector3 SoundTarget = Vector3.zero;
        /// <summary>
        /// The ship this handler steers; every behavior reads its transform and rotation, and
        /// several write its MyTarget and timers.
        /// </summary>
        Ship ship;

        /// <summary>
        /// 0 while the way ahead is clear, otherwise 1 or 2 as picked by SetAvoidanceDirection and
        /// held until the path clears.
        /// </summary>
        int AvoidCollisionDirection;
        ObstacleAvoidanceDirections ObstacleAvoidanceSwitch;

        /// <summary>
        /// Control outputs. A behavior method sets only the flags it touches, so any flag it leaves
        /// alone keeps the value from an earlier call.
        /// </summary>
        bool rotateLeft;
        bool rotateRight;
        bool thrustInput;
        bool reverseInput;
        /// <summary>
        /// Squared distance in world units to whatever was measured last. Detectors and behaviors
        /// both overwrite it, so its meaning depends on call order.
        /// </summary>
        float DistanceToTargetSquared;
        /// <summary>
        /// Bearing of the current goal in degrees, 0..360, measured from the ship's rotation so
        /// that 90 is straight ahead; the code turns left for values above 90 up to 270 and right
        /// for the rest.
        /// </summary>
        float rotateDirection;
        bool boosting;
        bool fireInput;
        bool UsedPlaceholder;

        /// <summary>
        /// Rolled once in the constructor. Dynamic ships skip the reflex delay in TrackTarget. In
        /// Flee, when no threat is found inside the red zone radius, they do nothing beyond
        /// thrusting.
        /// </summary>
        bool DynamicType;
        /// <summary>
        /// Only a dynamic ship can be a player killer; DetectShips then ranks ships not controlled
        /// by the AI above AI ships.
        /// </summary>
        bool PlayerKiller;

        SearchBehavior currentSearchBehavior;
        /// <summary>
        /// Chosen on first read and cached. A random pick among the non-None values is replaced for
        /// the Hunter, Tactical, Joyride and Defender subtypes; Default, Evader, Miner and
        /// ZoneSentry keep it. The subtype is read only at that first pick, so writing None through
        /// the setter is what makes the next read choose again.
        /// </summary>
        SearchBehavior SearchBehaviorSelection
        {
            get
            {
                if (currentSearchBehavior == SearchBehavior.None)
                {
                    // Random.Range with int arguments excludes its maximum: with eight names this
                    // yields 1..7, never None.
                    currentSearchBehavior = (SearchBehavior)Random.Range(1, System.Enum.GetNames(typeof(SearchBehavior)).Length);

                    if(AISubtypeSelection == AISubtypes.Hunter)
                    {
                        currentSearchBehavior = SearchBehavior.ShortRangeSearch;
                    }
                    else if(AISubtypeSelection == AISubtypes.Tactical)
                    {
                        currentSearchBehavior = SearchBehavior.AudioSearch;
                    }
                    else if (AISubtypeSelection == AISubtypes.Joyride)
                    {
                        currentSearchBehavior = SearchBehavior.WideRangeSearch;
                    }
                    else if (AISubtypeSelection == AISubtypes.Defender)
                    {
                        currentSearchBehavior = SearchBehavior.DefenderSearch;
                    }
                }
                return currentSearchBehavior;
            }
            set
            {
                currentSearchBehavior = value;
            }
        }



        /// <summary>
        /// Unlike SearchBehaviorSelection, this is recomputed on every read, so ships of other
        /// subtypes may get a different style each time. Hunter always gets Straight and Tactical
        /// always gets Flank.
        /// </summary>
        TargetBehaviors TargetBehaviorSelection
        {
            get
            {
                TargetBehaviors selection = (TargetBehaviors)Random.Range(1, System.Enum.GetNames(typeof(TargetBehaviors)).Length);

                if (AISubtypeSelection == AISubtypes.Hunter)
                {
                    selection = TargetBehaviors.Straight;
                }
                else if (AISubtypeSelection == AISubtypes.Tactical)
                {
                    selection = TargetBehaviors.Flank;
                }
                return selection;
            }
        }
        /// <summary>
        /// Destination for GoToPointSearch; when SearchPointSelected is false, a new one is drawn
        /// on the next call.
        /// </summary>
        Vector3 SearchPoint;
        bool SearchPointSelected;

        /// <summary>
        /// Time.fixedTime deadline that ends the current turning or straight-flying phase of
        /// WideRangeSearch.
        /// </summary>
        float WideRangeTimer = 0f;

        /// <summary>
        /// Turn-phase flag and direction (0 right, 1 left) shared by WideRangeSearch and
        /// ShortRangeSearch, so a turn begun by one carries over if the other is called next.
        /// </summary>
        bool SearchBehaviorTurning;
        int SearchBehaviorTurnType;

        /// <summary>
        /// Phase deadline for ShortRangeSearch, used like WideRangeTimer.
        /// </summary>
        float ShortRangeTimer = 0f;

        /// <summary>
        /// Until this time, SidewaysTargeting keeps thrusting without re-aiming once the target is
        /// in its firing position.
        /// </summary>
        float OvershootTimer;

        /// <summary>
        /// Evader and Hunter each read their own parameter, and every other subtype shares
        /// AIFleeThreshold.
        /// </summary>
        public float FleeThreshold
        {
            get
            {
                if(AISubtypeSelection== AISubtypes.Evader)
                {
                    return GameParameters.sAIEvaderTypeFleeThreshold;
                }
                else if (AISubtypeSelection == AISubtypes.Hunter)
                {
                    return GameParameters.sAIHunterTypeFleeThreshold;
                }
                else
                {
                    return GameParameters.AIFleeThreshold;
                }
            }
        }
        /// <summary>
        /// True for sAITimeToEvadeAfterShotLowHealth seconds after ship.LastTimeShot; for example,
        /// a shot at 10 with a window of 3 gives true until fixedTime reaches 13.
        /// </summary>
        bool RecentlyShot
        {
            get
            {
                return Time.fixedTime < ship.LastTimeShot + GameParameters.sAITimeToEvadeAfterShotLowHealth;
            }
        }

        /// <summary>
        /// RamEnemy clears Ram once the ship closes within the collision distance of its enemy.
        /// </summary>
        bool Ram;
        bool RamDecided;

        Freighter myFreighter;

        AISubtypes AISubtypeSelection = AISubtypes.Default;
        bool GetSubtype;

        /// <summary>
        /// False while ZoneSentryBehavior travels toward the safe zone center, true while it holds
        /// there and fires.
        /// </summary>
        bool ZoneSentryFireMode;

        /// <summary>
        /// TrackTarget thrusts only while farther than this from the target.
        /// </summary>
        private float CombatHaltDistance;
        /// <summary>
        /// Degrees by which SidewaysTargeting shifts its aiming band so the ship does not point
        /// straight at the target.
        /// </summary>
        private float FlankingDirectionMod;

        /// <summary>
        /// Set when DefendFreighter comes within the enter-orbit distance, and cleared beyond the
        /// exit-orbit distance.
        /// </summary>
        bool OrbitingFreighter;
        bool HuntFreighters;

        bool FreighterBehaviorSet;

        /// <summary>
        /// Rolls the dynamic and player-killer traits once per ship. Percent parameters become
        /// probabilities against Random.value. With sAIDynamicTypePercent 40 and
        /// sAIPercentChancePlayerKiller 25, 40% of ships are dynamic and 10% overall are player
        /// killers, because &amp;&amp; skips the second roll for non-dynamic ships.
        /// </summary>
        public AiStateMachineHandler(Ship myShip)
        {
            ship = myShip;
            ObstacleAvoidanceSwitch = ObstacleAvoidanceDirections.None;
            AISubtypeSelection = AISubtypes.Default;

            DynamicType = Random.value < GameParameters.sAIDynamicTypePercent / 100.0f;

            PlayerKiller = DynamicType && Random.value < GameParameters.sAIPercentChancePlayerKiller / 100.0f;

            if(PlayerKiller)
            {
                LogHandler.Log($"AI ship {ship.SpaceObjectId} Player Killer PK and prefers player ships");
            }
        }

        /// <summary>
        /// While the game is paused, not started or in pregame, or while fixedTime is before
        /// ship.TimeToContinueMovement, it clears ship.AIocc and returns early.
        /// </summary>
        public void MachineUpdate()
        {
            if(GameController.PauseGame || Time.fixedTime<ship.TimeToContinueMovement || !GameController.instance.GameStarted || GameController.instance.InPregame)
            {
                ship.AIocc = null;
                return;
            }
            LogHandler.LogError("Fatal error calling AI brain");
        }


        bool HeadingTowardsDamageCrystal(SpaceObject so)
        {
            return false;
        }
        /// <summary>
        /// Counts objects within sAIRedZoneSafeDistance of the red zone as inside it; DetectBuff
        /// uses this to skip buffs near the zone.
        /// </summary>
        bool IsInOrCloseRedZone(SpaceObject so)
        {
            return so.IsInsideRedZone(GameParameters.sAIRedZoneSafeDistance);
        }

        bool IsBeingAttacked()
        {
            return ship.IsInCombat();
        }

        /// <summary>
        /// Flies toward the safe zone at full boost. Turn flags are cleared first, so the ship
        /// flies straight in the 89..91 band. If the zone is roughly ahead (75..105) and something
        /// blocks the way, it swerves to the ObstacleAvoidanceSwitch side and returns early,
        /// skipping the normal steering and reverse.
        /// </summary>
        void ReturnToSafeZone()
        {
            thrustInput = true;
            boosting = true;

            rotateLeft = false;
            rotateRight = false;

            Vector2 relativePoint = PlaceZones.instance.safeZone.transform.position - ship.transform.position;
            float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
            // Atan2 gives -180..180 degrees; adding 360 to negative values maps the world angle
            // into 0..360.
            float positiveAngle = angle < 0 ? 360 + angle : angle;
            // Example: ship rotation 350 and safe zone at world angle 30 give (30 - 350 + 360) %
            // 360 = 40, below 89, so the ship turns right.
            rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

            if (rotateDirection > 75 && rotateDirection < 105)
            {
                if (DetectObstacle())
                {
                    if (ObstacleAvoidanceSwitch == ObstacleAvoidanceDirections.Left)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else
                    {
                        rotateLeft = false;
                        rotateRight = true;
                    }
                    return;
                }
            }

            if (rotateDirection <= 270 && rotateDirection >= 91)
            {
                rotateLeft = true;
                rotateRight = false;
            }
            else if (rotateDirection > 270 || rotateDirection < 89)
            {
                rotateRight = true;
                rotateLeft = false;
            }

            // reverseInput is raised alongside thrust whenever the zone lies outside 75..105. A
            // bearing of 200 gives a left turn plus reverse, while 100 gives only the left turn.
            if (rotateDirection < 75 || rotateDirection > 105)
            {
                reverseInput = true;
            }
        }

        /// <summary>
        /// Runs from danger at full boost. Once the ship is farther from the red zone center than
        /// the scaled radius, it aims for the safe zone; otherwise it aims straight away from the
        /// nearest detected ship. With neither, non-dynamic ships fall back to heading home, mining
        /// or idling.
        /// </summary>
        void Flee()
        {
            bool FacingSafeZone = false;
            thrustInput = true;
            boosting = true;

            Ship ShipToFlee = DetectShips();
            Vector2 relativePoint = new Vector2();
            bool OutOfRedZone=false;
            // The red zone's x scale times AIAcceptableDistanceFromCenterModifier serves as a
            // radius, compared in squared form to avoid a square root. The next line overwrites
            // the distance DetectShips just stored.
            float DistanceToRedZone = Mathf.Abs(PlaceZones.instance.redZone.transform.localScale.x) * GameParameters.AIAcceptableDistanceFromCenterModifier;
            float DistanceToRedZoneSquared = DistanceToRedZone * DistanceToRedZone;
            DistanceToTargetSquared = (PlaceZones.instance.redZone.transform.position - ship.transform.position).sqrMagnitude;

            if (DistanceToTargetSquared > DistanceToRedZoneSquared)
            {
                relativePoint = PlaceZones.instance.safeZone.transform.position - ship.transform.position;
                OutOfRedZone = true;
            }

            // The non-short-circuit | evaluates both sides. When OutOfRedZone is true, the
            // safe-zone aim set above is kept even if a ship was detected.
            if (ShipToFlee != null | OutOfRedZone)
            {
                if (!OutOfRedZone)
                {
                    // Pointing from the threat to this ship gives a heading directly away from it.
                    relativePoint = ship.transform.position - ShipToFlee.transform.position;
                }

                float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                float positiveAngle = angle < 0 ? 360 + angle : angle;
                rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up
                // The 87..93 band counts as facing the aim, the only state in which a new evasive
                // maneuver may be rolled.
                if (rotateDirection <= 270 && rotateDirection >= 93)
                {
                    rotateLeft = true;
                    rotateRight = false;
                }
                else if (rotateDirection > 270 || rotateDirection <= 87)
                {
                    rotateRight = true;
                    rotateLeft = false;
                }

                else
                {
                    FacingSafeZone = true;
                }
                // Once EvasionTimer has passed, a new maneuver 0..3 and a random duration are
                // drawn, but only while facing the aim. Until the timer runs out, the maneuver
                // overrides the steering above: 0 turns left, 1 turns right, and 2 and 3 fly
                // straight.
                if (Time.fixedTime >= ship.EvasionTimer)
                {
                    if (FacingSafeZone)
                    {
                        ship.EvasiveManeuver = UnityEngine.Random.Range(0, 4);
                        ship.EvasionTimer = Time.fixedTime + UnityEngine.Random.Range(GameParameters.AIEvadeTimerMin, GameParameters.AIEvadeTimerMax);
                    }
                }
                else
                {
                    if (ship.EvasiveManeuver == 0)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else if (ship.EvasiveManeuver == 1)
                    {
                        rotateRight = true;
                        rotateLeft = false;
                    }
                    else
                    {
                        rotateRight = false;
                        rotateLeft = false;
                    }
                    boosting = true;
                }
            }

            else if (DynamicType == false)
            {
                // Reached only when no threat was detected and the ship is within the red zone
                // radius computed above.
                if (ship.IsOutsideOfSafeZone())
                {
                    HeadTowardsSafeZone();
                }
                else
                {
                    var AsteroidTarget = DetectAsteroids();
                    if (AsteroidTarget != null)
                    {
                        MineAsteroids(AsteroidTarget);
                    }
                    else
                    {
                        //chill
                        ship.PlaceholderAI();
                    }
                }
            }
        }

        /// <summary>
        /// Sets ship.MyTarget even when given null, in which case no flags change. Fires only
        /// inside the 88..92 band and within AIAsteroidMiningFireDistance. Thrust depends on
        /// distance alone: the ship keeps approaching while it turns and stops thrusting within
        /// AIAsteroidMiningMoveDistance, so 10 means no thrust closer than 10 units. fireInput is
        /// never lowered here.
        /// </summary>
        public void MineAsteroids(Asteroid targetAsteroid)
        {
            ship.MyTarget = targetAsteroid;
            if (targetAsteroid != null)
            {
                Vector2 relativePoint = targetAsteroid.transform.position - ship.transform.position;
                float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                float positiveAngle = angle < 0 ? 360 + angle : angle;
                rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                if (rotateDirection <= 270 && rotateDirection >= 92)
                {
                    rotateLeft = true;
                    rotateRight = false;
                }
                else if (rotateDirection > 270 || rotateDirection <= 88)
                {
                    rotateRight = true;
                    rotateLeft = false;
                }
                else
                {
                    DistanceToTargetSquared = (targetAsteroid.transform.position - ship.transform.position).sqrMagnitude;
                    if (DistanceToTargetSquared <= Mathf.Pow(GameParameters.AIAsteroidMiningFireDistance,2))
                    {
                        fireInput = true;
                    }
                }
                DistanceToTargetSquared = (targetAsteroid.transform.position - ship.transform.position).sqrMagnitude;
                if (DistanceToTargetSquared > Mathf.Pow(GameParameters.AIAsteroidMiningMoveDistance, 2))
                {
                    thrustInput = true;
                }
                else
                {
                    thrustInput = false;
                }
            }
        }

        /// <summary>
        /// A Buff is approached exactly like a health crystal.
        /// </summary>
        public void CollectBuff(Buff NearestBuff)
        {
            CollectCrystals(NearestBuff);
        }
        /// <summary>
        /// Approaches a pickup with careful aiming. Thrust starts off and is enabled only in the
        /// 85..95 band, where the ship also trims toward 90; outside it, the ship turns without
        /// thrust. Within 0.5 degrees of 90, both turns stop. Targets beyond AICrystalBoostDistance
        /// force boost and thrust whatever the aim. Example: bearing 92 near the crystal gives
        /// thrust with a left trim, while 150 far away gives a left turn with boost and thrust.
        /// </summary>
        public void CollectCrystals(SpaceObject NearestCrystal)
        {
            ship.MyTarget = NearestCrystal;
            thrustInput = false;
            Vector2 relativePoint = NearestCrystal.transform.position - ship.transform.position;
            float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
            float positiveAngle = angle < 0 ? 360 + angle : angle;
            rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up
            DistanceToTargetSquared = (NearestCrystal.transform.position - ship.transform.position).sqrMagnitude;
            if (rotateDirection <= 270 && rotateDirection >= 95)
            {
                rotateRight = false;
            }
            else if (rotateDirection > 270 || rotateDirection <= 85)
            {
                rotateRight = true;
            }
            else
            {
                thrustInput = true;
                rotateRight = rotateDirection - 90 < 0;
            }
            // rotateLeft mirrors rotateRight, so exactly one turn flag is set until the 0.5-degree
            // check.
            rotateLeft = !rotateRight;

            if (Mathf.Abs(rotateDirection - 90) <= .5f)
            {
                rotateLeft = false;
                rotateRight = false;
            }

            if (DistanceToTargetSquared > (GameParameters.AICrystalBoostDistance * GameParameters.AICrystalBoostDistance))
            {
                boosting = true;
            }
            else
            {
                boosting = false;
            }
            if (boosting)
            {
                thrustInput = true;
            }
            
        }

        /// <summary>
        /// Hides behind Cover from Threat. An obstacle ahead takes priority: the ship swerves to
        /// the ObstacleAvoidanceSwitch side with thrust, and with None nothing changes.
        /// </summary>
        public void TakeCover(SpaceObject Threat, SpaceObject Cover)
        {
            if (DetectObstacle())
            {
                if (ObstacleAvoidanceSwitch == ObstacleAvoidanceDirections.Left)
                {
                    rotateLeft = true;
                    rotateRight = false;
                    thrustInput = true;
                }
                else if (ObstacleAvoidanceSwitch == ObstacleAvoidanceDirections.Right)
                {
                    rotateLeft = false;
                    rotateRight = true;
                    thrustInput = true;
                }
            }
            else
            {
                Vector3 ThreatToCoverVector = (Cover.transform.position - Threat.transform.position).normalized;
                float DistanceBetweenThreatAndCover = Vector2.Distance(Threat.transform.position, Cover.transform.position);
                // The cover point lies on the line from threat through cover,
                // AIAsteroidCoverDistance past the cover: threat (0,0), cover (10,0) and a
                // distance of 5 give (15,0).
                Vector3 CoverPoint = Threat.transform.position + (ThreatToCoverVector * (DistanceBetweenThreatAndCover + GameParameters.AIAsteroidCoverDistance));

                Vector2 relativePoint = CoverPoint - ship.transform.position;
                float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                float positiveAngle = angle < 0 ? 360 + angle : angle;
                rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                // Bearings from 87 to 93 inclusive form the aiming band. There the ship thrusts
                // and boosts only while farther than AICoverPointDistance from the point;
                // otherwise every flag keeps its previous value.
                if (rotateDirection <= 270 && rotateDirection > 93)
                {
                    rotateLeft = true;
                    rotateRight = false;
                }
                else if (rotateDirection > 270 || rotateDirection < 87)
                {
                    rotateRight = true;
                    rotateLeft = false;
                }
                else
                {
                    if ((CoverPoint - ship.transform.position).sqrMagnitude > GameParameters.AICoverPointDistance * GameParameters.AICoverPointDistance)
                    {
                        thrustInput = true;
                        boosting = true;

                        // As in CollectCrystals, a bearing above 90 turns left, toward the cover
                        // point.
                        rotateRight = rotateDirection - 90 < 0;
                        rotateLeft = !rotateRight;
                    }
                }
            }
        }

        /// <summary>
        /// Uses an 85..95 dead band; inside it the turn flags keep whatever an earlier call left,
        /// and thrust plus boost are always on.
        /// </summary>
        void HeadTowardsSafeZone()
        {
            Vector2 relativePoint = PlaceZones.instance.safeZone.transform.position - ship.transform.position;
            float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
            float positiveAngle = angle < 0 ? 360 + angle : angle;
            rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

            if (rotateDirection <= 270 && rotateDirection >= 95)
            {
                rotateLeft = true;
                rotateRight = false;
            }
            else if (rotateDirection > 270 || rotateDirection <= 85)
            {
                rotateRight = true;
                rotateLeft = false;
            }
            thrustInput = true;
            boosting = true;
        }

        /// <summary>
        /// Drifts between random points. The first call only picks a point inside a circle about
        /// the world origin, whose radius is the red zone's x scale less sAIRedZoneSafeDistance.
        /// Later calls steer there and drop the point once within the square root of 200, about
        /// 14.1 units, or when it falls inside the red zone margin, so the next call picks again.
        /// </summary>
        void GoToPointSearch()
        {
            if (SearchPointSelected == false)
            {
                float DistanceToRedZone = PlaceZones.instance.redZone.transform.localScale.x;
                SearchPoint = UnityEngine.Random.insideUnitCircle * (DistanceToRedZone - GameParameters.sAIRedZoneSafeDistance);
                SearchPointSelected = true;
            }
            else
            {
                if (!SpaceObject.IsInsideRedZone(SearchPoint, GameParameters.sAIRedZoneSafeDistance))
                {
                    Vector2 relativePoint = SearchPoint - ship.transform.position;
                    float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                    float positiveAngle = angle < 0 ? 360 + angle : angle;
                    rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up
                    DistanceToTargetSquared = (ship.transform.position - SearchPoint).sqrMagnitude;
                    if (rotateDirection <= 270 && rotateDirection >= 94)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else if (rotateDirection > 270 || rotateDirection <= 86)
                    {
                        rotateRight = true;
                        rotateLeft = false;
                    }

                    thrustInput = true;

                    if (DistanceToTargetSquared < 200)
                    {
                        SearchPointSelected = false;
                    }
                }
                else
                {
                    SearchPointSelected = false;
                }
            }
        }
        /// <summary>
        /// Alternates turning and straight flight on one timer. Trace: at t 0, with the timer at 0,
        /// a direction is drawn and the timer set to, say, 2, and the second block turns until 2.
        /// At t 2, the third block sets the timer to, say, 10 and ends the turn, so the ship flies
        /// straight until 10. Because the blocks run in this order, a new turn takes effect on the
        /// tick it starts. Thrust is always on.
        /// </summary>
        void WideRangeSearch()
        {

            if (!SearchBehaviorTurning)
            {
                if (Time.fixedTime >= WideRangeTimer)
                {
                    // Random.Range(0, 2) on ints yields 0 or 1.
                    SearchBehaviorTurnType = UnityEngine.Random.Range(0, 2);
                    SearchBehaviorTurning = true;
                    WideRangeTimer = Time.fixedTime + UnityEngine.Random.Range(GameParameters.AIRandomTurnTimerMin, GameParameters.AIRandomTurnTimerMax);
                }
            }
            if (SearchBehaviorTurning)
            {
                if (Time.fixedTime < WideRangeTimer)
                {
                    switch (SearchBehaviorTurnType)
                    {
                        case 0:
                            rotateRight = true;
                            break;
                        case 1:
                            rotateLeft = true;
                            break;
                    }
                }
            }
            if (SearchBehaviorTurning)
            {
                if (Time.fixedTime >= WideRangeTimer)
                {
                    WideRangeTimer = Time.fixedTime + UnityEngine.Random.Range(GameParameters.AILongDistanceTimerMin, GameParameters.AILongDistanceTimerMax);
                    SearchBehaviorTurning = false;
                }
            }
            thrustInput = true;
        }

        /// <summary>
        /// Same phase cycle as WideRangeSearch, but straight stretches last
        /// AIShortDistanceTimerMin..Max seconds instead of the long-distance range.
        /// </summary>
        void ShortRangeSearch()
        {
            if (!SearchBehaviorTurning)
            {
                if (Time.fixedTime >= ShortRangeTimer)
                {
                    SearchBehaviorTurnType = UnityEngine.Random.Range(0, 2);
                    SearchBehaviorTurning = true;
                    ShortRangeTimer = Time.fixedTime + UnityEngine.Random.Range(GameParameters.AIRandomTurnTimerMin, GameParameters.AIRandomTurnTimerMax);
                }
            }
            if (SearchBehaviorTurning)
            {
                if (Time.fixedTime < ShortRangeTimer)
                {
                    switch (SearchBehaviorTurnType)
                    {
                        case 0:
                            rotateRight = true;
                            break;
                        case 1:
                            rotateLeft = true;
                            break;
                    }
                }
            }
            if (SearchBehaviorTurning)
            {
                if (Time.fixedTime >= ShortRangeTimer)
                {
                    ShortRangeTimer = Time.fixedTime + UnityEngine.Random.Range(GameParameters.AIShortDistanceTimerMin, GameParameters.AIShortDistanceTimerMax);
                    SearchBehaviorTurning = false;
                }
            }
            thrustInput = true;
        }

        /// <summary>
        /// Heads for the safe zone with thrust but no boost, using an 86..94 dead band.
        /// </summary>
        void HeadToCenterSearch()
        {
            Vector2 relativePoint = PlaceZones.instance.safeZone.transform.position - ship.transform.position;
            float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
            float positiveAngle = angle < 0 ? 360 + angle : angle;
            rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up
            if (rotateDirection <= 270 && rotateDirection >= 94)
            {
                rotateLeft = true;
                rotateRight = false;
            }
            else if (rotateDirection > 270 || rotateDirection <= 86)
            {
                rotateRight = true;
                rotateLeft = false;
            }
            thrustInput = true;
        }

        /// <summary>
        /// Chases the nearest sound. DetectSound keeps the current target unless a nearer noisy
        /// ship appears. Within 20 units (400 squared) the target is cleared, and with no target
        /// the ship falls back to ShortRangeSearch.
        /// </summary>
        void AudioSearch()
        {
            SoundTarget = DetectSound(SoundTarget);
            if (SoundTarget != Vector3.zero)
            {
                Vector2 relativePoint = SoundTarget - ship.transform.position;
                float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                float positiveAngle = angle < 0 ? 360 + angle : angle;
                rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up
                DistanceToTargetSquared = (SoundTarget - ship.transform.position).sqrMagnitude;
                if (rotateDirection <= 270 && rotateDirection >= 94)
                {
                    rotateLeft = true;
                    rotateRight = false;
                }
                else if (rotateDirection > 270 || rotateDirection <= 86)
                {
                    rotateRight = true;
                    rotateLeft = false;
                }

                thrustInput = true;

                if (DistanceToTargetSquared < 400)
                {
                    SoundTarget = Vector3.zero;
                }
            }
            else
            {
                ShortRangeSearch();
            }
        }


        /// <summary>
        /// Flanks ship.MyTarget, which must be set on entry. The sign of DirectionMod follows
        /// ObstacleAvoidanceSwitch (Right positive, anything else negative) and flips on a 10% roll
        /// each call.
        /// </summary>
        void SidewaysTargeting()
        {
            bool TargetInFront = false;

            float DirectionMod;
            if (ObstacleAvoidanceSwitch == ObstacleAvoidanceDirections.Right)
            {
                DirectionMod = FlankingDirectionMod;
            }
            else
            {
                DirectionMod = -FlankingDirectionMod;
            }
            if (UnityEngine.Random.value < .10) //random ai mods
            {
                DirectionMod = DirectionMod * -1;
            }
            // RelPoint runs from the target to this ship. A positive dot with the target's up
            // vector puts this ship in the target's forward half. TargetInFront is true only when
            // this ship is not there and is within AIFireRange.
            Vector3 RelPoint = ship.transform.position - ship.MyTarget.transform.position;
            DistanceToTargetSquared = RelPoint.sqrMagnitude;
            if (Vector3.Dot(ship.MyTarget.transform.up, RelPoint) > 0 || DistanceToTargetSquared > GameParameters.AIFireRange * GameParameters.AIFireRange)
            {
                TargetInFront = false;
            }
            else
            {
                TargetInFront = true;
            }

            if (TargetInFront == false)
            {
                if (ship.MyTarget != null)
                {
                    Vector2 relativePoint = (Vector2)ship.MyTarget.transform.position - (Vector2)ship.transform.position;
                    float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                    float positiveAngle = angle < 0 ? 360 + angle : angle;
                    rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                    rotateRight = false;
                    rotateLeft = false;

                    // The aiming band is shifted by DirectionMod. With 20, left covers 111..270
                    // and right covers up to 109 and above 270, so the ship holds the target about
                    // 20 degrees off its nose instead of pointing at it. Inside the band both
                    // flags stay false.
                    if (rotateDirection <= 270 && rotateDirection >= 91 + DirectionMod)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else if (rotateDirection > 270 || rotateDirection <= 89 + DirectionMod)
                    {
                        rotateRight = true;
                        rotateLeft = false;
                    }
                    // A one-in-three roll inverts both flags each call; inside the band, that
                    // turns both on.
                    if (UnityEngine.Random.value < 0.333)//ai mods
                    {
                        rotateRight = !rotateRight;
                        rotateLeft = !rotateLeft;
                    }
                }
                thrustInput = true;

                DistanceToTargetSquared = (ship.transform.position - ship.MyTarget.transform.position).sqrMagnitude;
                if (Vector3.Dot(ship.MyTarget.transform.up, RelPoint) <= 0 && DistanceToTargetSquared < GameParameters.AIFireRange * GameParameters.AIFireRange)
                {
                    OvershootTimer = UnityEngine.Random.Range(GameParameters.AIOvershootTimerMin, GameParameters.sAIOvershootTimerMax) + Time.fixedTime;
                }
            }
            else
            {
                // Once OvershootTimer has passed, the ship aims tightly (89.5..91.5) and boosts in
                // while beyond AIGetCloserDistance. Before then, it keeps thrusting on its current
                // turn flags.
                if (Time.fixedTime > OvershootTimer)
                {
                    if (ship.MyTarget != null)
                    {
                        Vector2 relativePoint = (Vector2)ship.MyTarget.transform.position - (Vector2)ship.transform.position;
                        float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                        float positiveAngle = angle < 0 ? 360 + angle : angle;
                        rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                        if (rotateDirection <= 270 && rotateDirection >= 91.5f)
                        {
                            rotateLeft = true;
                            rotateRight = false;
                        }
                        else if (rotateDirection > 270 || rotateDirection <= 89.5f)
                        {
                            rotateRight = true;
                            rotateLeft = false;
                        }
                        DistanceToTargetSquared = (ship.transform.position - ship.MyTarget.transform.position).sqrMagnitude;
                        if (DistanceToTargetSquared > GameParameters.AIGetCloserDistance * GameParameters.AIGetCloserDistance)
                        {
                            thrustInput = true;
                            boosting = true;
                        }
                    }
                }
                else
                {
                    thrustInput = true;
                }
            }
            // Fire follows line of sight on every call, so fireInput can drop back to false here.
            fireInput = TargetInSight();
        }


        /// <summary>
        /// Keeps the nose on ship.MyTarget. Losing sight after seeing the target on the previous
        /// call starts a reflex delay of AIReflexDelayMin..Max seconds with no turning; dynamic
        /// ships zero it and react at once. Turning stops within 0.25 degrees of 90, and 10% of
        /// turning calls go the other way. The ship boosts while beyond CombatHaltDistance and
        /// stops thrusting inside it.
        /// </summary>
        void TrackTarget()
        {
            bool targetInSight = TargetInSight();
            if (targetInSight)
            {
                fireInput = true;
            }

            if (!targetInSight && ship.SawTargetLastFrame)
            {
                ship.ReflexTimer = Time.fixedTime + UnityEngine.Random.Range(GameParameters.AIReflexDelayMin, GameParameters.AIReflexDelayMax);

                //AI mods to the rescue
                if (DynamicType)
                {
                    ship.ReflexTimer = 0;
                }
            }

            rotateRight = false;
            rotateLeft = false;

            if (ship.MyTarget != null && Time.fixedTime >= ship.ReflexTimer)
            {
                Vector2 relativePoint = (Vector2)ship.MyTarget.transform.position - (Vector2)ship.transform.position;
                float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                float positiveAngle = angle < 0 ? 360 + angle : angle;
                // The bearing relative to the ship's heading is 90 when aligned, wrapped into
                // 0..360 so that headings either side of 0 compare alike.
                if (Mathf.Abs((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f - 90) > 0.25f)
                {
                    rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                    // Example: bearing 120 turns left and 300 turns right, unless the 10% roll on
                    // the next line flips them.
                    rotateLeft = rotateDirection <= 269.5f && rotateDirection >= 90.5f;
                    rotateLeft = UnityEngine.Random.value <= .1f ? !rotateLeft : rotateLeft;
                    rotateRight = !rotateLeft;
                }
            }

            if (ship.MyTarget != null)
            {
                DistanceToTargetSquared = (ship.transform.position - ship.MyTarget.transform.position).sqrMagnitude;
                if (DistanceToTargetSquared > CombatHaltDistance * CombatHaltDistance)
                {
                    thrustInput = true;
                    boosting = true;
                }
                else
                {
                    thrustInput = false;
                }
            }

            // Must run last, so that the next call compares against this call's sight result.
            ship.SawTargetLastFrame = targetInSight;
        }

        /// <summary>
        /// Charges the enemy at full boost with an 89..91 dead band, and clears Ram once inside
        /// sAIShipCollisionDistance.
        /// </summary>
        void RamEnemy(SpaceObject Enemy)
        {
            Vector2 relativePoint = Enemy.transform.position - ship.transform.position;
            float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
            float positiveAngle = angle < 0 ? 360 + angle : angle;
            rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up
            if (rotateDirection <= 270 && rotateDirection >= 91)
            {
                rotateLeft = true;
                rotateRight = false;
            }
            else if (rotateDirection > 270 || rotateDirection <= 89)
            {
                rotateRight = true;
                rotateLeft = false;
            }
            thrustInput = true;
            boosting = true;

            DistanceToTargetSquared = (Enemy.transform.position - ship.transform.position).sqrMagnitude;
            if (DistanceToTargetSquared < GameParameters.sAIShipCollisionDistance * GameParameters.sAIShipCollisionDistance)
            {
                Ram = false;
            }

        }

        /// <summary>
        /// Travels to the safe zone center until within sAIZoneSentryCenterDistance, then fires
        /// continuously. With no target it spins toward the ObstacleAvoidanceSwitch side; with one
        /// it aims using an 89..91 band. Drifting beyond that same distance drops it back to
        /// travel, so one threshold both switches the mode on and off.
        /// </summary>
        void ZoneSentryBehavior()
        {
            Vector3 SafeZonePosition = PlaceZones.instance.safeZone.transform.position;

            if (ZoneSentryFireMode == false)
            {
                Vector2 relativePoint = SafeZonePosition - ship.transform.position;
                float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                float positiveAngle = angle < 0 ? 360 + angle : angle;
                rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                if (rotateDirection <= 270 && rotateDirection >= 94)
                {
                    rotateLeft = true;
                    rotateRight = false;
                }
                else if (rotateDirection > 270 || rotateDirection <= 86)
                {
                    rotateRight = true;
                    rotateLeft = false;
                }

                thrustInput = true;

                DistanceToTargetSquared = (SafeZonePosition - ship.transform.position).sqrMagnitude;
                if (DistanceToTargetSquared <= GameParameters.sAIZoneSentryCenterDistance * GameParameters.sAIZoneSentryCenterDistance)
                {
                    ZoneSentryFireMode = true;
                }
            }
            else if (ZoneSentryFireMode == true)
            {
                if (ship.MyTarget == null)
                {
                    if (ObstacleAvoidanceSwitch == ObstacleAvoidanceDirections.Left)
                    {
                        rotateLeft = true;
                    }
                    else if (ObstacleAvoidanceSwitch == ObstacleAvoidanceDirections.Right)
                    {
                        rotateRight = true;
                    }
                }
                else
                {
                    Vector2 relativePoint = ship.MyTarget.transform.position - ship.transform.position;
                    float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                    float positiveAngle = angle < 0 ? 360 + angle : angle;
                    rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                    if (rotateDirection <= 270 && rotateDirection >= 91)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else if (rotateDirection > 270 || rotateDirection <= 89)
                    {
                        rotateRight = true;
                        rotateLeft = false;
                    }

                }

                fireInput = true;

                DistanceToTargetSquared = (SafeZonePosition - ship.transform.position).sqrMagnitude;
                if (DistanceToTargetSquared > GameParameters.sAIZoneSentryCenterDistance * GameParameters.sAIZoneSentryCenterDistance)
                {
                    ZoneSentryFireMode = false;
                }

            }
        }

        /// <summary>
        /// Escorts a freighter and does nothing when it is null. Orbit uses hysteresis: with enter
        /// 10 and exit 15, the ship closes until under 10, then orbits until farther than 15. The
        /// parameter hides the myFreighter field.
        /// </summary>
        void DefendFreighter(Freighter myFreighter)
        {
            if (myFreighter != null)
            {
                float DistanceBetweenShipandFreighter = (myFreighter.transform.position - ship.transform.position).sqrMagnitude;

                DistanceToTargetSquared = DistanceBetweenShipandFreighter;
                if (OrbitingFreighter == false && DistanceBetweenShipandFreighter < GameParameters.AIDefenderEnterOrbitDistance * GameParameters.AIDefenderEnterOrbitDistance)
                {
                    OrbitingFreighter = true;
                }
                if (OrbitingFreighter == true && DistanceBetweenShipandFreighter > GameParameters.AIDefenderExitOrbitDistance * GameParameters.AIDefenderExitOrbitDistance)
                {
                    OrbitingFreighter = false;
                }

                if (OrbitingFreighter == false)
                {
                    Vector2 relativePoint = myFreighter.transform.position - ship.transform.position;
                    float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                    float positiveAngle = angle < 0 ? 360 + angle : angle;
                    rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                    if (rotateDirection <= 270 && rotateDirection >= 93)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else if (rotateDirection > 270 || rotateDirection <= 87)
                    {
                        rotateRight = true;
                        rotateLeft = false;
                    }
                }
                else
                {
                    Vector2 relativePoint = myFreighter.transform.position - ship.transform.position;
                    float angle = Mathf.Atan2(relativePoint.y, relativePoint.x) * Mathf.Rad2Deg;
                    float positiveAngle = angle < 0 ? 360 + angle : angle;
                    rotateDirection = ((positiveAngle - ship.GetRotation() + 360.0f) % 360.0f);//+360 is to make sure negatives dont mess up

                    // While orbiting, bearings 181..360 turn left and 0..179 turn right. Both pull
                    // the bearing back toward 180, a quarter turn from dead ahead, so constant
                    // thrust carries the ship around the freighter.
                    if (rotateDirection <= 360 && rotateDirection >= 181)
                    {
                        rotateLeft = true;
                        rotateRight = false;
                    }
                    else if(rotateDirection >= 0 && rotateDirection <= 179)
                    {
                        rotateLeft = false;
                        rotateRight = true;
                    }
                }

                thrustInput = true;
            }
        }

        /// <summary>
        /// Finds the ship to engage; Miner and Joyride scan a shorter radius. Candidates must be
        /// other ships on layer 12, more opaque than the cloak opacity plus 0.05, within the radius
        /// after scaling, and outside the red zone. Dividing squared distance by opacity makes
        /// faint ships seem farther: 10 units at opacity 0.5 gives 100 / 0.5 = 200, as if about
        /// 14.1 units away.
        /// </summary>
        public Ship DetectShips()
        {
            Ship PotentialTarget = null;
            float DetectionRadius = 0;
            if (AISubtypeSelection == AISubtypes.Miner || AISubtypeSelection == AISubtypes.Joyride)
            {
                DetectionRadius = GameParameters.sAIShortRangeDetectShips;
            }
            else
            {
                DetectionRadius = GameParameters.AITargetDetectionRadius;
            }

            float Distance = Mathf.Infinity;
            Collider2D[] Things = Physics2D.OverlapCircleAll(ship.transform.position, DetectionRadius);
            
            bool playerTargetChosen = false;
            for (int i = 0; i < Things.Length; i++)
            {
                var ColliderThings = Things[i];
                if (ColliderThings.gameObject == ship.gameObject)
                {
                    continue;
                }
                var OtherShip = ColliderThings.gameObject.GetComponent<Ship>();

                if (ColliderThings.gameObject.layer == 12)
                {
                    if (OtherShip != null)
                    {
                        var DistanceToOtherShip = (ColliderThings.transform.position - ship.transform.position).sqrMagnitude;
                        if (OtherShip.OpacityPercent > GameParameters.CloakInfo.Opacity + .05f)
                        {
                            DistanceToOtherShip = DistanceToOtherShip / OtherShip.OpacityPercent;
                            // For a player killer, ships not controlled by the AI bypass the
                            // nearer-than-best check. Once one is chosen, only a nearer such ship
                            // can replace it, and AI ships can no longer win.
                            bool TargetIsPlayer = PlayerKiller && !OtherShip.ShipIsAIControlled;
                            if (DistanceToOtherShip < DetectionRadius * DetectionRadius)
                            {
                                if (TargetIsPlayer || DistanceToOtherShip < Distance)
                                {
                                    if (!OtherShip.IsInsideRedZone(0f))
                                    {

                                        if (!(playerTargetChosen && (OtherShip.ShipIsAIControlled==true || DistanceToOtherShip >= Distance)))
                                        {
                                            if(TargetIsPlayer)
                                            {
                                                playerTargetChosen = true;
                                                LogHandler.Log($"Ai ship {this.ship.SpaceObjectId} Player killer going after {OtherShip.SpaceObjectId}");
                                            }
                                            PotentialTarget = OtherShip;
                                            Distance = DistanceToOtherShip;
                                            // Stores the opacity-scaled value, not the true
                                            // squared distance.
                                            DistanceToTargetSquared = Distance;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return PotentialTarget;
        }

        /// <summary>
        /// Returns the nearest ship that made a sound, starting from CurrentTarget. Its distance is
        /// the bar a new source must beat, so an existing target is kept unless a nearer noisy ship
        /// is found; a zero CurrentTarget sets no bar. Sources must be other layer 12 ships outside
        /// the red zone and within AIAudioDetectionRadius.
        /// </summary>
        public Vector3 DetectSound(Vector3 CurrentTarget)
        {
            Vector3 TargetPos = CurrentTarget;
            float Distance = Mathf.Infinity;
            if (TargetPos != Vector3.zero)
            {
                Distance = (TargetPos - ship.transform.position).sqrMagnitude;
            }

            Collider2D[] Things = Physics2D.OverlapCircleAll(ship.transform.position, GameParameters.AIAudioDetectionRadius);
            for (int i = 0; i < Things.Length; i++)
            {
                var ColliderThings = Things[i];

                Ship OtherShip = ColliderThings.gameObject.GetComponent<Ship>();
                if (OtherShip != null && ColliderThings.gameObject.layer == 12)
                {
                    float DistanceOfNewPos = (ColliderThings.transform.position - ship.transform.position).sqrMagnitude;
                    if (DistanceOfNewPos < Distance && ColliderThings.gameObject != ship.gameObject && !SpaceObject.IsInsideRedZone(OtherShip, 0f) && ColliderThings.GetComponent<Ship>().MadeASound == true)
                    {
                        TargetPos = ColliderThings.gameObject.transform.position;
                        Distance = DistanceOfNewPos;
                        DistanceToTargetSquared = DistanceOfNewPos;
                    }

                }
            }
            return TargetPos;
        }

        //raycasts forward from the ship's center and wings to detect asteroids, and from the center to detect ships
        bool DetectObstacle()
        {
            RaycastHit2D asteroidCenterDetector = Physics2D.Raycast(ship.transform.position, ship.transform.up, GameParameters.AIAsteroidDetectionDistance, ship.AsteroidMask);
            RaycastHit2D asteroidLeftWingDetector = Physics2D.Raycast(ship.LeftWing.position, ship.transform.up, GameParameters.AIAsteroidDetectionDistance, ship.AsteroidMask);
            RaycastHit2D asteroidRightWingDetector = Physics2D.Raycast(ship.RightWing.position, ship.transform.up, GameParameters.AIAsteroidDetectionDistance, ship.AsteroidMask);
            RaycastHit2D shipDetector = Physics2D.Raycast(ship.transform.position, ship.transform.up, GameParameters.AIOtherShipDetectionDistance, ship.ShipMask);

            // Any of the four hits counts. The caller learns only that something is ahead, not
            // where, and picks a side from its own state.
            if (asteroidCenterDetector.collider != null || asteroidLeftWingDetector.collider != null || asteroidRightWingDetector.collider != null || shipDetector.collider != null)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns 0 when clear. On first detection it picks 1 or 2 (int Random.Range excludes 3)
        /// and keeps returning that choice until a clear check resets it.
        /// </summary>
        int SetAvoidanceDirection()
        {
            if (DetectObstacle())
            {
                if (AvoidCollisionDirection == 0)
                {
                    AvoidCollisionDirection = UnityEngine.Random.Range(1, 3);
                    return AvoidCollisionDirection;
                }
                else
                {
                    return AvoidCollisionDirection;
                }
            }
            else
            {
                AvoidCollisionDirection = 0;
                return AvoidCollisionDirection;
            }
        }

        /// <summary>
        /// True only when the first collider on ShipMask within AIFireRange straight ahead is the
        /// target itself; anything nearer in line blocks it.
        /// </summary>
        bool TargetInSight()
        {
            if (ship.MyTarget != null)
            {
                RaycastHit2D rayCastFiringDecider = Physics2D.Raycast(ship.transform.position, ship.transform.up, GameParameters.AIFireRange, ship.ShipMask);

                if (rayCastFiringDecider.collider != null)
                {
                    GameObject rayCastHit = rayCastFiringDecider.collider.transform.gameObject;
                    // An asteroid's hit collider may belong to a child object, so the parent
                    // Asteroid's GameObject is compared instead.
                    if (ship.MyTarget.myType == SpaceObject.SpaceObjectType.Asteroid)
                    {
                        if (rayCastHit.GetComponentInParent<Asteroid>() != null)
                        {
                            rayCastHit = rayCastHit.GetComponentInParent<Asteroid>().gameObject;
                        }
                    }

                    if (rayCastHit != null && rayCastHit == ship.MyTarget.transform.gameObject)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Nearest HealthCrystal on layer 16 within AICrystalDetectionRadius that is not Deadly and
        /// not inside the red zone; null when none qualify.
        /// </summary>
        public HealthCrystal DetectHealthCrystals()
        {
            HealthCrystal PotentialTarget = null;
            float DetectionRadius = GameParameters.AICrystalDetectionRadius;

            float Distance = Mathf.Infinity;
            Collider2D[] Things = Physics2D.OverlapCircleAll(ship.transform.position, DetectionRadius);

            for (int i = 0; i < Things.Length; i++)
            {
                var ColliderThings = Things[i];
                var healthCrystal = ColliderThings.gameObject.GetComponent<HealthCrystal>();
                if (healthCrystal != null && !healthCrystal.Deadly && ColliderThings.gameObject.layer == 16)
                {
                    var DistanceToHealthCrystal = (ColliderThings.transform.position - ship.transform.position).sqrMagnitude;
                    if (DistanceToHealthCrystal < Distance && !SpaceObject.IsInsideRedZone(healthCrystal, 0f))
                    {
                        PotentialTarget = healthCrystal;
                        Distance = DistanceToHealthCrystal;
                        DistanceToTargetSquared = DistanceToHealthCrystal;
                    }
                }
            }
            return PotentialTarget;
        }

        /// <summary>
        /// Nearest asteroid within AIAsteroidDetectionRadius and outside the red zone. Layer 15
        /// colliders are resolved to their parent Asteroid; one without it logs an error and is
        /// skipped. An asteroid with several colliders is seen several times, but the strict
        /// less-than keeps the first entry.
        /// </summary>
        public Asteroid DetectAsteroids()
        {
            Asteroid curAsteroid = null;
            float asteroidDist = Mathf.Infinity;

            float DetectionRadius = GameParameters.AIAsteroidDetectionRadius;
            Collider2D[] Things = Physics2D.OverlapCircleAll(ship.transform.position, DetectionRadius);

            for (int i = 0; i < Things.Length; i++)
            {
                var ColliderThings = Things[i];

                Asteroid t_Asteroid = null;
                if(ColliderThings.gameObject.layer==15)
                {
                    t_Asteroid = ColliderThings.gameObject.GetComponentInParent<Asteroid>();
                    if (t_Asteroid == null)
                    {
                        LogHandler.LogError($"Dynamic Ship {ship.SpaceObjectId} asteroid missing component! ");
                    }
                }

                if (t_Asteroid != null && !t_Asteroid.IsInsideRedZone(0f))
                {
                    var curDistance = (t_Asteroid.gameObject.transform.position - ship.transform.position).sqrMagnitude;
                    if (curDistance < asteroidDist)
                    {
                        curAsteroid = t_Asteroid;
                        asteroidDist = curDistance;
                        DistanceToTargetSquared = curDistance;
                    }


                }
            }
            return curAsteroid;
        }

        /// <summary>
        /// Picks a freighter to guard from all objects tagged Freighter, ignoring those in the red
        /// zone or beyond FreighterFarDistance. A freighter inside FreighterCloseDistance always
        /// takes over. A mid-range one is taken only if nothing is chosen yet or the current pick
        /// is itself mid-range, so the last mid-range freighter found wins unless a close one
        /// exists. With close 10 and far 30, freighters at 25 then 8 yield 8, and 8 then 25 also
        /// yield 8.
        /// </summary>
        Freighter DetectFreighters()
        {
            Freighter guardThisFreighter = null;

            var PotentialFreighterslist = GameObject.FindGameObjectsWithTag("Freighter");
            foreach (var freighterObject in PotentialFreighterslist)
            {
                var FreighterCheck = freighterObject.GetComponent<Freighter>();
                if (FreighterCheck == null || SpaceObject.IsInsideRedZone(FreighterCheck, 0f)) continue;

                var Distance = (FreighterCheck.transform.position - ship.transform.position).sqrMagnitude;

                if (Distance < GameParameters.FreighterFarDistance * GameParameters.FreighterFarDistance)
                {
                    if (Distance < GameParameters.FreighterCloseDistance * GameParameters.FreighterCloseDistance)
                    {
                        guardThisFreighter = FreighterCheck;
                    }
                    else
                    {
                        if (guardThisFreighter != null)
                        {
                            var oldFreighterDistance = (guardThisFreighter.transform.position - ship.transform.position).sqrMagnitude;
                            if (oldFreighterDistance > GameParameters.FreighterCloseDistance * GameParameters.FreighterCloseDistance)
                            {
                                guardThisFreighter = FreighterCheck;
                                DistanceToTargetSquared = Distance;
                            }
                        }
                        else
                        {
                            DistanceToTargetSquared = Distance;
                            guardThisFreighter = FreighterCheck;
                        }
                    }
                }             
            }

            return guardThisFreighter;
        }

        /// <summary>
        /// Looks for a buff only when Buff.IsBuffSlotted reports true for BuffType.none on this
        /// ship. Among objects tagged Buff within AICrystalDetectionRadius, it keeps the nearest
        /// whose type is not already slotted for this ship and that lies neither in nor near the
        /// red zone.
        /// </summary>
        public Buff DetectBuff()
        {
            Buff curBuff = null;
            if (Buff.IsBuffSlotted(ship.SpaceObjectId, Buff.BuffType.none) == true)
            {
                float buffDist = Mathf.Infinity;

                Collider2D[] Things = Physics2D.OverlapCircleAll(ship.transform.position, GameParameters.AICrystalDetectionRadius);

                for (int i = 0; i < Things.Length; i++)
                {
                    if (Things[i].gameObject.CompareTag("Buff") == false) continue;

                    var curDist = (Things[i].transform.position - ship.transform.position).sqrMagnitude;

                    // Distance is checked before the component lookups, so only candidates nearer
                    // than the current best pay for them.
                    if (curDist < buffDist)
                    {
                        Buff objBuff = Things[i].gameObject.GetComponent<Buff>();

                        if (objBuff == null) continue;

                        if (IsInOrCloseRedZone(objBuff)) continue;

                        if (Buff.IsBuffSlotted(ship.SpaceObjectId, objBuff.buffType)) continue;

                        curBuff = objBuff;
                        buffDist = curDist;
                        DistanceToTargetSquared = curDist;
                    }
                }
            }
            return curBuff;
        }
        /// <summary>
        /// The map is a rectangle about the origin with half-widths MapSizeX and MapSizeY, and
        /// edges count as inside: with MapSizeX 100, x of 100 passes and 100.1 fails.
        /// </summary>
        public bool ShipInsideMapBoundaries()
        {
            if (ship.transform.position.x > GameParameters.MapSizeX ||
                 ship.transform.position.x < -GameParameters.MapSizeX ||
                 ship.transform.position.y > GameParameters.MapSizeY ||
                 ship.transform.position.y < -GameParameters.MapSizeY)
            {
                return false;
            }
            return true;
        }
    }
}
