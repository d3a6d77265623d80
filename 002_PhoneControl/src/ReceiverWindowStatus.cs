/*
 * Groups the receiver window's setting, hidden state, places and note into one record.
 */
namespace PhoneControl;

internal sealed record ReceiverWindowStatus(string Setting, bool On, bool Hidden, bool Proved, int[] SavedPlace,
                                            int[] Place, bool Frozen, string Note, bool OffForRun);
