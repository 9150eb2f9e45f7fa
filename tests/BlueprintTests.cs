// Blueprints: the string the player copies and pastes, and the file the browser keeps, carry the
// buildings and their links whole; a changed string is refused.
using System.IO;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BlueprintTests
{
	/// <summary>
	/// Two buildings joined by one link, the belt feeding the assembler's slot 2, so round trips
	/// must carry links as well as fields.
	/// </summary>
	static BlueprintData Sample()
	{
		BlueprintData bp = BlueprintData.CreateNew();
		bp.shortDesc = "belt into assembler";
		bp.areas = new[] { new BlueprintArea { index = 0, parentIndex = -1, areaSegments = 200, width = 4, height = 3 } };
		BlueprintBuilding belt = new BlueprintBuilding { index = 0, itemId = 2001, modelIndex = 35, localOffset_x = 1.5f, localOffset_y = 2f, yaw = 90f, parameters = new int[0] };
		BlueprintBuilding assembler = new BlueprintBuilding { index = 1, itemId = 2303, modelIndex = 65, localOffset_x = 3f, recipeId = 5, parameters = new[] { 1, 2 } };
		belt.outputObj = assembler;
		belt.outputToSlot = 2;
		bp.buildings = new[] { belt, assembler };
		return bp;
	}

	[Fact]
	public void StringRoundTripsAndAChangeIsRefused()
	{
		string code = Sample().ToBase64StringBuilder().ToString();
		BlueprintData back = new BlueprintData();
		back.FromBase64String(code);
		Assert.True(back.isValid);
		Assert.Equal("belt into assembler", back.shortDesc);
		Assert.Equal(2, back.buildings.Length);
		Assert.Equal(2303, back.buildings[1].itemId);
		Assert.Equal(5, back.buildings[1].recipeId);
		Assert.Equal(new[] { 1, 2 }, back.buildings[1].parameters);
		Assert.Equal(1.5f, back.buildings[0].localOffset_x);
		// The link must come back as the very object read for building 1, not an equal copy.
		Assert.Same(back.buildings[1], back.buildings[0].outputObj);
		Assert.Equal(2, back.buildings[0].outputToSlot);
		Assert.Equal(4, back.areas[0].width);

		// Five characters past the first quote; swapping A for B, or anything else for A, always
		// changes exactly one character.
		int i = code.IndexOf('"') + 5;
		string changed = code.Substring(0, i) + (code[i] == 'A' ? 'B' : 'A') + code.Substring(i + 1);
		BlueprintData bad = new BlueprintData();
		bad.FromBase64String(changed);
		Assert.False(bad.isValid);
	}

	[Fact]
	public void FileRoundTrips()
	{
		string path = Path.Combine(Setup.home, "bp", "belt.txt");
		Assert.True(Sample().SaveBlueprintData(path));
		BlueprintData back = BlueprintData.CreateFromFile(path);
		Assert.True(back.isValid);
		Assert.Equal(2, back.buildings.Length);
		// LoadHeader gives 0 for the saved file and 1 when the file does not exist.
		Assert.Equal(0, new BlueprintData().LoadHeader(path));
		Assert.Equal(1, new BlueprintData().LoadHeader(path + ".missing"));
	}

	// Copying drops buildings the tables do not know, and the links that pointed at them.
	[Fact]
	public void UnknownBuildingsAreDropped()
	{
		BlueprintData bp = Sample();
		BlueprintBuilding unknown = new BlueprintBuilding { index = 2, itemId = 9999, modelIndex = 65, parameters = new int[0] };
		bp.buildings[1].inputObj = unknown;
		// The unknown building sits between the two known ones, so keeping the assembler means its
		// index drops from 2 to 1.
		bp.buildings = new[] { bp.buildings[0], unknown, bp.buildings[1] };
		bp.CheckBuildingData();
		Assert.Equal(2, bp.buildings.Length);
		Assert.Equal(2303, bp.buildings[1].itemId);
		Assert.Equal(1, bp.buildings[1].index);
		Assert.Null(bp.buildings[1].inputObj);
		Assert.Same(bp.buildings[1], bp.buildings[0].outputObj);
	}
}
