using System;
using System.Collections.Generic;
using Brinetor;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Drives a game the way the player does: a new game from the host's scene, frames, and the
    /// stand-in's input state.
    /// </summary>
    public static class Play
    {
        public const float FrameTime = 0.05f;

        /// <summary>A new game, stepped until its areas are populated.</summary>
        public static Sim NewGame()
        {
            GameScene.Build();
            GameScene.Frame(FrameTime);
            Sim sim = SimManager.instance.sim;
            if (!RunUntil(() => sim.stepCount > 0 && !Areas.populatingAreas && sim.simData.units.Count > 0))
                throw new TimeoutException("the new game did not start");
            return sim;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                GameScene.Frame(FrameTime);
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                GameScene.Frame(FrameTime);
            }
            return condition();
        }

        /// <summary>
        /// Puts the mouse over the middle of a tile: the ground camera looks straight down, one
        /// pixel one world unit, the screen centre under the camera.
        /// </summary>
        public static void MouseOver(Point tile)
        {
            Vector3 cam = GameManager.instance.groundCamera.cam.transform.position;
            Input.mousePosition = new Vector3(Screen.width / 2f + tile.x + 0.5f - cam.x, Screen.height / 2f + tile.y + 0.5f - cam.z, 0);
        }

        /// <summary>
        /// A building placed, repaired to full hitpoints and finished the way the new game makes its
        /// camp ready, once the sim holds it on its tile.
        /// </summary>
        public static Building Ready(Point point, Building.Type type)
        {
            Building building = BuildingManager.instance.AddBuilding(point, type);
            building.Repair(building.GetBlueprint().hitpoints);
            building.FinishConstruction();
            Assert.True(RunUntil(() => BuildingManager.instance.GetBuilding(point) == building));
            return building;
        }

        /// <summary>A click over a tile: the mouse over it, the button pressed for a frame, released for a frame.</summary>
        public static void Click(Point tile, int button)
        {
            MouseOver(tile);
            Input.SetMouseButton(button, true);
            Frames(1);
            Input.SetMouseButton(button, false);
            Frames(1);
        }

        /// <summary>A key pressed for a frame and released the next (the group keys act on release).</summary>
        public static void Tap(KeyCode key)
        {
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>Whether the hover's hint starts with text (null: no hint) and its cursor is the given one.</summary>
        public static bool Offers(string text, GameCursor.CursorType? cursor = null)
        {
            return (text == null ? CursorInfo.shown == null : CursorInfo.shown != null && CursorInfo.shown.StartsWith(text))
                && (cursor == null || GameCursor.instance.shown == cursor);
        }

        /// <summary>
        /// The units selected and the mouse over the tile, Tab until the option shows: true when it does.
        /// </summary>
        public static bool Hover(Point tile, IEnumerable<Unit> units, string text, GameCursor.CursorType? cursor = null)
        {
            Select.instance.ClearUnitSelection();
            foreach (Unit unit in units)
                Select.instance.AddUnitToSelection(unit, false);
            MouseOver(tile);
            Frames(1);
            for (int i = 0; i < 30 && !Offers(text, cursor); i++)
                Tap(KeyCode.Tab);
            return Offers(text, cursor);
        }

        /// <summary>The player's command: the option hovered, then a click of the command button.</summary>
        public static void Choose(Point tile, IEnumerable<Unit> units, string text, GameCursor.CursorType? cursor = null)
        {
            Assert.True(Hover(tile, units, text, cursor), "over " + tile + " shows " + GameCursor.instance.shown + " '" + CursorInfo.shown + "', not '" + text + "'");
            Click(tile, 1);
        }

        /// <summary>The building selected by a click, its rally button, then a click on the tile.</summary>
        public static void Rally(Building building, Point tile)
        {
            Click(building.point, 0);
            Assert.Same(building, Select.instance.selectedBuilding);
            RallyPoint.instance.StartRally(building);
            Click(tile, 0);
            Assert.Equal(tile, building.rallyPoint);
        }

        /// <summary>The building panel, once a click has selected the building and a frame has filled it.</summary>
        public static StorageMenu Panel(Building building)
        {
            Click(building.point, 0);
            Frames(1);
            Assert.Same(building, Select.instance.selectedBuilding);
            return Select.instance.storageMenu;
        }

        /// <summary>A route made with the panel's route tool: the mat's row, then a click on the target.</summary>
        public static void Route(StorageBuilding from, StorageBuilding to, Mats.Type mat)
        {
            Panel(from).mats[(int)mat].StartRoute();
            Click(to.point, 0);
        }
    }
}
