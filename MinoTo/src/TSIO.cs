/*
 * Stores one IO record for a person: card number, flags, a type, a description and workspace text,
 * with IOTime and IODate kept as separate DateTime values.
 */
using System;

namespace MinoTo
{
    public class TSIO
    {
        public int Id { get; set; }
        public string Almosana { get; set; }
        public int PrsId { get; set; }
        public string CardNo { get; set; }
        public int Flags { get; set; }
        public DateTime IOTime { get; set; }
        public DateTime IODate { get; set; }
        public int IOType { get; set; }
        public string IODesc { get; set; }
        public string WorkspacesId { get; set; }
    }
}
