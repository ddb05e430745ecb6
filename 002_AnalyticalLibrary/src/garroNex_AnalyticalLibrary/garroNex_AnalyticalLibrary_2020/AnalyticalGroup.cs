namespace ZenveRix
{
	public enum AnalyticalGroup
	{
		AG_None = 0,
		AG_Forms = 1,
		AG_Buildings = 2,
		AG_BuildingShells = 3,
		AG_ExternalWindows = 4,
		AG_ExternalDoors = 5,
		AG_Rooms = 6,
		AG_RoomShells = 7,
		AG_InternalWindows = 8,
		AG_InternalDoors = 9,
		AG_Stairs = 10,
		AG_Other = 11,
		Buildings = AG_Buildings, Rooms = AG_Rooms, Windows = AG_ExternalWindows,
		Roof = AG_BuildingShells, Wall = AG_BuildingShells, Floor = AG_BuildingShells,
		CalculationPoints = 12, Grids = 13, Results = 14,
	}

	public enum AnalyticalObjectType
	{
		AOT_None = 0,
		AOT_Room = 1,
		AOT_RoomShell = 2,
		AOT_Door = 3,
		AOT_DoorFrame = 4,
		AOT_Window = 5,
		AOT_WindowFrame = 6,
		AOT_Opening = 7,
		AOT_Stair = 8,
		AOT_ExternalShellObject = 9,
		AOT_ShadingObject = 10,
		AOT_Other = 11,
		AOT_Space = AOT_Room, AOT_SpaceSeparation = AOT_RoomShell, AOT_Shell = AOT_RoomShell,
		AOT_ExteriorAperture = AOT_Opening, AOT_InteriorAperture = AOT_Opening,
		AOT_ExteriorShellObject = AOT_ExternalShellObject, AOT_ShellBuilding = AOT_ExternalShellObject,
		AOT_ShellForm = AOT_ShadingObject, AOT_Others = AOT_Other,
		StairsRun = AOT_Stair, WallExternal = AOT_ShadingObject, WallInternal = AOT_ExternalShellObject,
		Frame = AOT_WindowFrame, Glass = AOT_Window, DoorPanel = AOT_Door, DoorFrame = AOT_DoorFrame,
	}

	public enum AnalyticalModelType
	{
		AMT_SpacePlaning = 1,
		AMT_UrbanPlaning = 2,
		Space = AnalyticalObjectType.AOT_Space, SpaceShell = AnalyticalObjectType.AOT_Shell,
		Window = AnalyticalObjectType.AOT_Window, Opening = AnalyticalObjectType.AOT_ExteriorAperture,
		Door = AnalyticalObjectType.AOT_InteriorAperture, Stair = AnalyticalObjectType.AOT_Stair,
		Panel = AnalyticalObjectType.AOT_Window, ExternalShell = AnalyticalObjectType.AOT_ShellBuilding,
		FormShell = AnalyticalObjectType.AOT_ShellForm,
	}
}
