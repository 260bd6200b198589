/*
 * Tests the scoring and session rules on GeoGame.Session, ChallengeMode and LocationData without
 * running the game. A session is reset with a clamp, a points target, a list and a level. Each
 * question then goes through startChoosing, some update calls and stopChoosing. The GameTime that
 * At builds gives the clock and the elapsed milliseconds of the frame, which the speed score adds
 * up. Distances go straight into update as miles, so accuracy points can be checked exactly.
 */
using System;
using geo.Location;
using Microsoft.Xna.Framework;
using Xunit;
using static geo.Location.LocationData.Cardinalite;
using StateType = geo.GeoGame.State.StateType;

namespace geo.Tests
{
    /// <summary>The rules jobs 5-11 rest on: distance, points, perfect answer, level target, places.</summary>
    public class ScoreRulesTests
    {
        /// <summary>
        /// Not clamped, so the whole globe counts and accuracy points reach zero at 6000 miles.
        /// </summary>
        static readonly LocationData.ClampInfo World = new LocationData.ClampInfo(false, false, 0);

        /// <summary>
        /// Both clocks get the same values: the total milliseconds and this frame's elapsed
        /// milliseconds.
        /// </summary>
        static GameTime At(double ms, double elapsedMs = 0)
        {
            return new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(elapsedMs),
                TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(elapsedMs));
        }

        static LocationData.LocationAnglesDeg Place(LocationData.Cardinalite ns, int lat, int latMin, LocationData.Cardinalite ew, int lon, int lonMin)
        {
            return LocationData.convertLatLongToAnglesDeg(new LocationData.LocationLatLong(ns, lat, latMin, ew, lon, lonMin));
        }

        static GeoGame.Session NewSession(int pointsNeeded, LocationData.ClampInfo clamp = null)
        {
            GeoGame.Session session = new GeoGame.Session(null);
            session.reset(clamp ?? World, pointsNeeded, LocationData.ListID.CAPITALS, 1);
            return session;
        }

        /// <summary>One question answered at once (full time points) at this many miles.</summary>
        static int Answer(GeoGame.Session session, int place, double miles)
        {
            // The question starts and stops at the same 1000 ms, so no time passes and the speed
            // points stay at 300.
            session.startChoosing(At(1000), new LocationData.LocationDescription(place, 0, 0, -1));
            session.stopChoosing(At(1000));
            session.update(At(1000), StateType.SOLUTION_MOVE_TO_CORRECT, false, null, miles, false);
            session.stopCountingAccuracy();
            // The points of this question alone: 500 + 300 = 800 at 3000 miles.
            return session.score.scoreAccuracy + session.score.scoreSpeed;
        }

        [Fact]
        public void DistanceOnTheGlobeBetweenKnownPlaces()
        {
            // Paris at 48°51' N, 2°21' E gives 48 + 51/60 = 48.85 and 2 + 21/60 = 2.35, both
            // negated. London's 0°7' W gives 7/60 = 0.1167, positive.
            LocationData.LocationAnglesDeg paris = Place(N, 48, 51, E, 2, 21), london = Place(N, 51, 30, W, 0, 7);
            // North and east are negative angles, south and west positive.
            Assert.Equal(-48.85f, paris.angleLat, 2);
            Assert.Equal(-2.35f, paris.angleLong, 2);
            Assert.Equal(0.1167f, london.angleLong, 3);
            Assert.InRange(LocationData.estimateDistanceValueMiles(paris, london), 210, 216);
            Assert.InRange(LocationData.estimateDistanceValueMiles(Place(N, 40, 43, W, 74, 0), london), 3440, 3490);
            Assert.InRange(LocationData.estimateDistanceValueMiles(london, Place(S, 33, 52, E, 151, 13)), 10500, 10640);
        }

        [Fact]
        public void AccuracyPointsFallToZeroAtTheMaximumAndUnderFortyMilesArePerfect()
        {
            GeoGame.Session session = NewSession(-1);
            session.startChoosing(At(1000), new LocationData.LocationDescription(1, 0, 0, -1));
            double[] miles = { 10, 39.9, 40, 3000, 6000, 9000 };
            // Under 40 miles an answer is perfect and earns 1500. From 40 on, the points are 1000
            // × (1 − miles / 6000) as a whole number: 40 gives 993, 3000 gives 500, and 6000 or
            // more gives 0.
            int[] points = { 1500, 1500, 993, 500, 0, 0 };
            for (int i = 0; i < miles.Length; i++)
            {
                session.update(At(1000), StateType.SOLUTION_MOVE_TO_CORRECT, false, null, miles[i], false);
                Assert.Equal(points[i], session.score.scoreAccuracy);
                Assert.Equal(miles[i] < 40, session.isAccuracyLessThanThresholdForPerfect(miles[i]));
            }

            // A clamped list shrinks the maximum with the share of the globe it spans:
            // (40 + 10) / 144 * (60 + 10) / 360 * 6 * 6000 = 2430 miles, so 1215 miles is half.
            LocationData.ClampInfo clamp = new LocationData.ClampInfo(true, true, 1) { latMin = -20, latMax = 20, longMin = 0, longMax = 60 };
            session = NewSession(-1, clamp);
            session.startChoosing(At(1000), new LocationData.LocationDescription(1, 0, 0, -1));
            session.update(At(1000), StateType.SOLUTION_MOVE_TO_CORRECT, false, null, 1215, false);
            Assert.Equal(500, session.score.scoreAccuracy);
        }

        [Fact]
        public void TimePointsStayFullForThreeSecondsThenFallToZeroAtElevenAndAMenuStopsTheClock()
        {
            GeoGame.Session session = NewSession(-1);
            session.startChoosing(At(1000), new LocationData.LocationDescription(1, 0, 0, -1));
            // Each update adds 500 ms, and six updates reach 3000 ms at full points. Past that,
            // each half second takes 18.75 from 300: 3500 ms gives 281, and 7000 ms gives 150.
            int[] after = { 300, 300, 300, 300, 300, 300, 281, 262, 243, 225, 206, 187, 168, 150 };
            foreach (int points in after)
            {
                session.update(At(1000, 500), StateType.CHOOSING, false, null, 0, true);
                Assert.Equal(points, session.score.scoreSpeed);
            }
            // An open menu or a frame without input (the fly-in) adds no time.
            session.update(At(1000, 500), StateType.CHOOSING, true, null, 0, true);
            session.update(At(1000, 500), StateType.CHOOSING, false, null, 0, false);
            Assert.Equal(7000f, session.score.currentSpeed);
            // Eight more half seconds take the clock from 7000 to 11000 ms, where speed points
            // reach 0.
            for (int i = 0; i < 8; i++)
                session.update(At(1000, 500), StateType.CHOOSING, false, null, 0, true);
            Assert.Equal(0, session.score.scoreSpeed);
            session.stopChoosing(At(1000));
            Assert.Equal(0, session.score.totalScoreSpeed);
            // Only one question was answered, so the average is its 11000 ms.
            Assert.Equal(11000f, session.score.averageSpeed);
        }

        [Fact]
        public void LevelTargetIsMetOrTheGameIsOver_AndEachLevelRaisesItOnTheNextList()
        {
            GeoGame.ChallengeMode challenge = new GeoGame.ChallengeMode();
            GeoGame.Session session = NewSession(-1);
            challenge.reset(session.score);
            Assert.Equal(6500, challenge.ScoreMin);
            Assert.Equal(LocationData.ListID.CAPITALS, challenge.Current);
            Assert.Equal(GeoGame.Planets.SkinID.Day, challenge.SkinID);
            challenge.Next();
            Assert.Equal(6900, challenge.ScoreMin);
            Assert.Equal(LocationData.ListID.BIG_CITIES, challenge.Current);
            Assert.Equal(GeoGame.Planets.SkinID.Night, challenge.SkinID);
            Assert.True(challenge.Borders);

            // 8 x (500 + 300) = 6400 misses 6500; 8 x (~520 + 300) = ~6550 meets it.
            foreach (double miles in new[] { 3000, 2880 })
            {
                session = NewSession(6500);
                int points = 0;
                for (int place = 1; place <= 8; place++)
                    points = Answer(session, place, miles);
                Assert.Equal(8 * points, session.score.totalScoreChallenge);
                // pointsNeeded reflects seven answers: at 3000 miles, 6500 − 7 × 800 = 900.
                Assert.Equal(6500 - 7 * points, session.score.pointsNeeded);
                // Game over exactly when the eight answers fall short: 8 × 800 = 6400 at 3000
                // miles, but 2880 miles gives 520 + 300 = 820, and 8 × 820 = 6560.
                Assert.Equal(8 * points < 6500, session.score.Gameover);
            }
        }

        [Fact]
        public void ASessionAsksEightDifferentPlacesAndEveryListHoldsThem()
        {
            GeoGame.Session session = NewSession(-1);
            LocationData.LocationDescription asked = new LocationData.LocationDescription(1, 2, 3, -1);
            session.startChoosing(At(1000), asked);
            // Played places are compared on all four values: changing the last from -1 to 4, or
            // the second from 2 to 5, makes a new place.
            Assert.True(session.hasAlreadyBeenPlayed(new LocationData.LocationDescription(1, 2, 3, -1)));
            Assert.False(session.hasAlreadyBeenPlayed(new LocationData.LocationDescription(1, 2, 3, 4)));
            Assert.False(session.hasAlreadyBeenPlayed(new LocationData.LocationDescription(1, 5, 3, -1)));
            // A reset clears the record of played places.
            session.reset(World, -1, LocationData.ListID.CAPITALS, -1);
            Assert.False(session.hasAlreadyBeenPlayed(asked));

            Localization locales = new Localization();
            locales.LoadContent("/" + GeoGame.loadingContentRootDirName + "/Data/strings/");
            LocationData data = new LocationData(null, "/" + GeoGame.loadingContentRootDirName + "/Data/location/");
            data.LoadContent(locales);
            foreach (LocationData.ListID list in Enum.GetValues(typeof(LocationData.ListID)))
            {
                data.switchList((int)list);
                session.reset(World, -1, list, -1);
                // Walks the list in order, skipping repeats, until eight different places were
                // asked or the list runs out.
                for (int i = 0; i < data.CurrentListLength() && !session.isMaxQuestionsReached(); i++)
                {
                    LocationData.Location place = data.getLocationByIndex(i);
                    if (session.hasAlreadyBeenPlayed(place.toDescription()))
                        continue;
                    // World Heritage places are named through their rank, the others through their
                    // name hash.
                    Assert.NotEmpty(list == LocationData.ListID.UNESCO ? locales.getWorldHeritage(place.unescoRank) : locales.getLocationName(place.name));
                    session.startChoosing(At(1000), place.toDescription());
                    Assert.False(session.isMaxQuestionsReached());
                    session.stopChoosing(At(1000));
                }
                // A list with fewer than eight different places ends the loop before the maximum
                // is reached.
                Assert.True(session.isMaxQuestionsReached(), list + " has fewer than 8 different places");
            }
        }
    }
}
