// The Dyson sphere's buildings in a running game, built as the build tool builds and fed as an inserter
// feeds: an ejector shoots sails into the orbit picked in its window; a silo's rockets build a node planned
// in the editor (Y) with the node brush, which refuses a node too close to another or beyond the latitude;
// the frame and shell brushes draw on a layer; a ray receiver feeds the swarm's power into the grid.
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class DysonSphereTests
{
	static void Click(UIButton b)
	{
		b.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
	}

	// Stands the player where the direction to the given point of the star system is 35° above the horizon.
	static void StandFacing(VectorLF3 uPoint)
	{
		PlanetData planet = GameMain.localPlanet;
		AstroData astro = planet.galaxy.astrosData[planet.id];
		Vector3 d = ((Vector3)Maths.QInvRotateLF(astro.uRot, uPoint - astro.uPos)).normalized;
		Vector3 side = Vector3.Cross(d, Vector3.up).normalized;
		GameMain.mainPlayer.position = (d * 0.57f + side * 0.82f).normalized * planet.realRadius;
	}

	// Clicks the node brush at a point of the layer (in its own frame, scaled as the editor draws it); the layer's node count after.
	static int ClickOnLayer(UIDysonEditor editor, Vector3 local)
	{
		DysonSphereLayer layer = editor.selection.singleSelectedLayer;
		Engine.MoveMouse(editor.screenCamera.WorldToScreenPoint(layer.currentRotation * local));
		Play.Frames(1);
		Engine.PressKey(KeyCode.Mouse0);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Mouse0);
		Play.Frames(1);
		return layer.nodeCount;
	}

	[Fact]
	public void EjectorShootsSailsIntoTheOrbitPickedInItsWindow()
	{
		Play.NewGame();
		GameMain.history.UnlockTech(1503);
		PlanetFactory f = Site.factory;
		DysonSwarm swarm = f.CheckOrCreateDysonSphere().swarm;
		PlanetData planet = GameMain.localPlanet;
		VectorLF3 star = planet.galaxy.astrosData[planet.id / 100 * 100].uPos;
		VectorLF3 toStar = star - planet.galaxy.astrosData[planet.id].uPos;
		StandFacing(star + VectorLF3.Cross((VectorLF3)swarm.orbits[1].up, toStar).normalized * swarm.orbits[1].radius);

		int plant = Site.Build(2204, Site.Spot(-4, 6));
		Site.Build(2201, Site.Spot(0, 6));
		int ejector = Site.Build(2311, Site.Spot(6, 6));
		Assert.True(Play.Feed(f, plant, 1006, 2));
		Assert.True(Play.Feed(f, ejector, 1501, 4));
		GameMain.mainPlayer.controller.actionInspect.SetInspectee(EObjectType.Entity, ejector);
		Play.Frames(2);
		UIEjectorWindow window = UIRoot.instance.uiGame.ejectorWindow;
		Assert.True(window.active);
		Click(window.orbitPicker.orbitButtons[1]);
		ref EjectorComponent e = ref f.factorySystem.ejectorPool[f.entityPool[ejector].ejectorId];
		Assert.Equal(1, e.orbitId);
		Assert.True(Play.Until(() => swarm.sailCount > 0, 3000), "no sail reached the orbit");
		Play.Frames(2);
		Assert.True(f.dysonSphere.energyGenCurrentTick > 0);
	}

	[Fact]
	public void SiloBuildsANodeDrawnWithTheNodeBrush()
	{
		Play.NewGame();
		GameMain.history.UnlockTech(1503);
		GameMain.history.UnlockTech(1522);
		Engine.PressKey(KeyCode.Y);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Y);
		Play.Frames(2);
		UIDysonEditor editor = UIRoot.instance.uiGame.dysonEditor;
		Assert.True(editor.active);
		Click(editor.controlPanel.hierarchy.layerPanel.layerAddButton);
		Click(editor.controlPanel.addLayerDialogue.okButton);
		DysonSphereLayer layer = editor.selection.singleSelectedLayer;
		Assert.NotNull(layer);
		Click(editor.controlPanel.toolbox.nodeToolButton);
		Play.Frames(1);
		Assert.Equal(UIDysonEditor.EBrushMode.Node, editor.brushMode);

		float r = layer.orbitRadius * 0.00025f;
		UIDEToolbox toolbox = editor.controlPanel.toolbox;
		Assert.Equal(1, ClickOnLayer(editor, Quaternion.Euler(0f, 20f, 0f) * new Vector3(0f, 0f, r)));
		Assert.Equal(1, ClickOnLayer(editor, Quaternion.Euler(0f, 22f, 0f) * new Vector3(0f, 0f, r)));
		Assert.Equal("布局太拥挤", toolbox.brushError);
		Assert.Equal(1, ClickOnLayer(editor, Quaternion.Euler(-30f, 20f, 0f) * new Vector3(0f, 0f, r)));
		Assert.Equal("超出应力系统", toolbox.brushError);
		Play.Key(KeyCode.Y);
		Assert.False(editor.active);

		PlanetFactory f = Site.factory;
		int plant = Site.Build(2204, Site.Spot(-4, 6));
		Site.Build(2201, Site.Spot(0, 6));
		int silo = Site.Build(2312, Site.Spot(8, 6));
		Assert.True(Play.Feed(f, plant, 1006, 8));
		Assert.True(Play.Feed(f, silo, 1503, 1));
		DysonNode node = layer.nodePool[1];
		Assert.Equal(0, node.sp);
		Assert.True(Play.Until(() => node.sp > 0, 3600), "the rocket built nothing");
		Assert.Equal(0, f.factorySystem.siloPool[f.entityPool[silo].siloId].bulletCount);
	}
	// Frames drawn with the frame brush through three points and back close a loop; the shell brush fills it.
	[Fact]
	public void FramesAndAShellDrawnWithTheBrushes()
	{
		Play.NewGame();
		GameMain.history.UnlockTech(1522);
		UIDysonEditor editor = UIRoot.instance.uiGame.dysonEditor;
		Engine.PressKey(KeyCode.Y);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Y);
		Play.Frames(2);
		Click(editor.controlPanel.hierarchy.layerPanel.layerAddButton);
		Click(editor.controlPanel.addLayerDialogue.okButton);
		DysonSphereLayer layer = editor.selection.singleSelectedLayer;
		Click(editor.controlPanel.toolbox.frameGeoToolButton);
		Play.Frames(1);
		Vector3 front = new Vector3(0f, 0f, layer.orbitRadius * 0.00025f);
		Vector3 a = Quaternion.Euler(0f, 10f, 0f) * front;
		ClickOnLayer(editor, a);
		ClickOnLayer(editor, Quaternion.Euler(0f, 30f, 0f) * front);
		ClickOnLayer(editor, Quaternion.Euler(-10f, 20f, 0f) * front);
		ClickOnLayer(editor, a);
		Assert.Equal(3, layer.nodeCount);
		Assert.Equal(3, layer.frameCount);

		Click(editor.controlPanel.toolbox.shellToolButton);
		Play.Frames(1);
		Assert.Equal(UIDysonEditor.EBrushMode.Shell, editor.brushMode);
		ClickOnLayer(editor, Quaternion.Euler(-3f, 20f, 0f) * front);
		Assert.Equal(1, layer.shellCount);
	}
	// A ray receiver on the sunward side draws the swarm's power into the planet's grid and runs a machine.
	[Fact]
	public void RayReceiverPowersTheGridFromTheSwarm()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		DysonSphere sphere = f.CheckOrCreateDysonSphere();
		PlanetData planet = GameMain.localPlanet;
		StandFacing(planet.galaxy.astrosData[planet.id / 100 * 100].uPos);
		for (int i = 0; i < 2000; i++)
		{
			sphere.swarm.AddSolarSail(default(DysonSail), 1, GameMain.gameTick + 100000);
		}
		int receiver = Site.Build(2208, Site.Spot(0, 6));
		Site.Build(2201, Site.Spot(4, 6));
		int assembler = Site.Build(2303, Site.Spot(9, 6), 5);
		Assert.True(Play.Feed(f, assembler, 1101, 4));
		PowerSystem power = f.powerSystem;
		int gen = f.entityPool[receiver].powerGenId;
		Assert.Equal(power.consumerPool[f.entityPool[assembler].powerConId].networkId, power.genPool[gen].networkId);
		Assert.True(Play.Until(() => f.factorySystem.assemblerPool[f.entityPool[assembler].assemblerId].produced[0] > 0, 1200));
		Assert.True(power.genPool[gen].capacityCurrentTick > 0);
	}
}
