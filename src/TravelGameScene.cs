/*
 * Five-round balloon game on a map. Five random elements of quiz element 1 are set up on the map,
 * and each round spawns a balloon carrying the flag of an element drawn from the lottery. The
 * player taps a balloon to select it, then taps the map to send it there. On arrival, the covered
 * element under the balloon's anchor is uncovered if it is the balloon's own element, and the next
 * round starts. A one-shot 10-second timer also starts new rounds without a match until
 * currentRound reaches maxScore.
 */
using Godot;
using System;
using System.Collections.Generic;

public class TravelGameScene : BaseScene {
    /// <summary>
    /// Caps both the number of elements placed on the map and the number of rounds.
    /// </summary>
    private static readonly int maxScore = 5;
    private static readonly int spawnTimeSec = 10;
    private static readonly Vector2 spawnPosition = new Vector2(-270, -80); 
    
    private MapLayer mapInstance;
    private MapElementLottery lottery = new MapElementLottery();
    private Balloon selectedBalloon;
    private int currentRound = 1;
    private Timer timer;

    public override void _Ready() {
        base._Ready();

        mapInstance = GetNode<MapLayer>("MapNode");
        mapInstance.Connect("MapSelectedSignal", this, nameof(OnMapSelectedSignal));
        mapInstance.Connect("MapElementSelectedSignal", this, nameof(OnMapElementSelectedSignal));
        mapInstance.Connect("MapElementSecondSelectedSignal", this, nameof(OnMapElementSecondSelectedSignal));
        mapInstance.SetMapPosition(spawnPosition);

        timer = GetNode<Timer>("Timer");
        timer.WaitTime = spawnTimeSec;
        timer.OneShot = true;
        timer.Connect("timeout", this, nameof(OnTimeout));
        timer.Start();

        SetupMapWithElements(1);
        SpawnBalloon();
    }

    private void OnTimeout() {
        // Once the round count reaches maxScore, the timer is not restarted, so timed spawning
        // stops for good.
        if (currentRound >= maxScore) {
            return;
        }
        RunNextRound();
    }

    private void SpawnBalloon() {
        PackedScene itemToMatchScene = GD.Load<PackedScene>("res://classes/scenes/travelGame/Balloon.tscn");
        Balloon balloon = (Balloon) itemToMatchScene.Instance();
        AddChild(balloon);
        MapElement element = lottery.DrawElementAndErase();
        balloon.SetupBallon(element, GetNewBalloonPosition());
        balloon.Connect(nameof(Balloon.BallonArrivedSignal), this, nameof(OnBallonArrivedSignal));
    }

    private Vector2 GetNewBalloonPosition() {
        Vector2 position = spawnPosition;
        // Adds up to 50 units of random offset on each axis; for example, an offset of (30, -10)
        // gives (-240, -90).
        position.x += RandomHelper.RandomFloat(-50, 50);
        position.y += RandomHelper.RandomFloat(-50, 50);
        return position;
    }

    private void OnBallonArrivedSignal(Balloon balloon) {
        MapElement mapElement = mapInstance.FindElementAtPosition(balloon.GetBallonPosition());
        // Arrivals over empty map or over an already uncovered element are ignored, and the
        // balloon stays where it is.
        if (mapElement == null) {
            return;
        }
        if (!mapElement.IsCovered()) {
            return;
        }
        // A wrong element gets UncoverAndCoverWithAnimation while the balloon stays visible, so it
        // can be sent again.
        if (mapElement != balloon.GetAssiciatedMapElement()) {
            mapElement.UncoverAndCoverWithAnimation();
            return;
        }
        PlayAudio("correct.mp3");
        mapElement.UncoverWithAnimation();
        balloon.Visible = false;

        // After the final correct arrival, map selection is turned off instead of starting another
        // round.
        if (currentRound >= maxScore) {
            mapInstance.EnableSelection(false);
            return;
        }
        RunNextRound();
    }
    
    private void RunNextRound() {
        SpawnBalloon();
        ++currentRound;
        // Restarting resets the full 10-second countdown, so a correct arrival also delays the
        // next timed spawn.
        timer.Start();
    }

    private void SetupMapWithElements(uint quizElement) {
        HashSet<int> ids = Utils.GetMapElementsIds(quizElement, 127L, true);
        // Removes ids until maxScore remain; for example, 12 ids means 7 are removed, leaving 5.
        int toRemove = ids.Count - maxScore;
        RandomHelper.RemoveIdsFromSet(ids, toRemove);
        Godot.Collections.Array allSprites = mapInstance.SetupMapElements(quizElement, ids, true);
        lottery.SetupLottery(allSprites);
    }

    /// <summary>
    /// A tap on empty map sends the selected balloon there and clears the selection. Tapping the
    /// selected balloon deselects it, and tapping another balloon selects that one.
    /// </summary>
    public void OnMapSelectedSignal(Vector2 clickPosition) {
        Balloon balloon = GetBalloonAtPosition(clickPosition);
        if (balloon == null) {
            if (selectedBalloon != null) {
                selectedBalloon.TravelToPosition(clickPosition);
                SetSelectedBalloon(null);
            }
            return;
        }

        if (balloon == selectedBalloon) {
            SetSelectedBalloon(null);
            return;
        }
        
        SetSelectedBalloon(balloon);
    }

    private void SetSelectedBalloon(Balloon balloon) {
        if (selectedBalloon != null) {
            selectedBalloon.Unselect();
        }
        selectedBalloon = balloon;
        if (selectedBalloon != null) {
            selectedBalloon.Select();
            // Moving the balloon to the last child draws it on top and makes GetBalloonAtPosition
            // find it first.
            MoveChild(selectedBalloon, GetChildCount() - 1);
        }
    }

    private Balloon GetBalloonAtPosition(Vector2 position) {
        // Scans from the last child to the first so the topmost balloon wins; hidden, arrived
        // balloons are skipped.
        for (int i = GetChildCount() - 1; i >= 0; --i) {
            Balloon balloon = GetChild(i) as Balloon;
            if (balloon != null){
                if (!balloon.Visible) {
                    continue;
                }
                if (balloon.IsPointInside(position)) {
                    return balloon;
                }
            }
        }
        return null;
    }
    
    public void OnMapElementSelectedSignal(MapElement sprite) {
        if (sprite == null) {
            return;
        }
        // Any element selection is cleared at once, so elements never stay selected in this game.
        mapInstance.UnselectElements();
    }

    public void OnMapElementSecondSelectedSignal(MapElement sprite) {
        
    }
}
