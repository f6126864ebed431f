using System.Collections.Generic;

// level name (or "GATES") to score, as stored online under "scores"
public class AppScoreSet : Dictionary<string, int>
{
}
