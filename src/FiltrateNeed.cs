/*
 * Holds the selected typeIDs for each filter group.
 */
using System.Collections.Generic;

public class FiltrateNeed
{
    public List<int> colorNeeds = new List<int>();
    public List<int> materalNeeds = new List<int>();
    public List<int> styleNeeds = new List<int>();
}
