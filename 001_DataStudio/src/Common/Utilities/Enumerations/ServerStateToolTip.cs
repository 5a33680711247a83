/*
 * Maps each ServerState to the phrase that CaptureMetadataValue and KnowledgePack append after
 * their own subject to build tooltip text.
 */
namespace DataStudio.Common.Utilities.Enumerations
{
    public static class ServerStateToolTip
    {
        public static string GetServerToolTip(ServerState stateForTip)
        {
            switch (stateForTip)
            {
                case ServerState.CloudOnly:
                    return "is saved in the cloud";

                case ServerState.LocalAndCloud:
                    return "is in sync with the cloud";

                case ServerState.LocalOnly:
                    return "is saved to your computer";

                case ServerState.ToBeDeleted:
                    return "will be deleted";

                case ServerState.ToBeSaved:
                    return "has pending changes that need to be saved";

                case ServerState.Missing:
                    return "could not be found in your project directory";

                // Any other state gives an empty phrase, so the text is just the subject with a
                // trailing space, for example "Metadata ".
                default:
                    return string.Empty;
            }
        }
    }
}
