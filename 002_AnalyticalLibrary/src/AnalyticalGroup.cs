/*
 * Enumerations naming analytical group kinds, analytical object kinds and model kinds, each member
 * pinned to an explicit integer value.
 */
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
		AG_CalculationPoints = 12,
		AG_Grids = 13,
		AG_Results = 14,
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
	}

	/// <summary>
	/// Has no member with value zero, so a default-initialized field of this type matches no named
	/// member.
	/// </summary>
	public enum AnalyticalModelType
	{
		AMT_SpacePlaning = 1,
		AMT_UrbanPlaning = 2,
	}
}
