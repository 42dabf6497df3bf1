/*
 * Property bag for one dynamic resource: names, version, Crc, path, domain and a downloaded flag.
 */
using System;

public class DynamicResData
{
    public string Name { get; set; }

    public string ResName { get; set; }

    public int Version { get; set; }

    public string Crc { get; set; }

    public string Path { get; set; }

    public string Domain { get; set; }

    public bool Downloaded { get; set; }
}
