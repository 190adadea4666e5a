/*
 * Serializable name and id pair whose string form is just its name.
 */
using System;

[Serializable]
public struct Category
{
	public string name;
	public int id;

    public override string ToString()
    {
        return name;
    }
}
