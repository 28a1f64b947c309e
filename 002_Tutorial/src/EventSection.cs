/// <summary>
/// The part of the game an operation event (OpEvent.sectionType) runs in.
/// </summary>
public enum EventSection
{
	EVENT_SECTION_CAMPAIGN = 1,
	EVENT_SECTION_DAILY_QUEST,
	EVENT_SECTION_LABYRINTH,
	EVENT_SECTION_VS
}
