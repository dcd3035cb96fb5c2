// Stands in for the Pleasant Password Server client library's models (PassMan.Client.ServiceModels): a credential and
// a credential folder of the server's tree. Partial so the client's other parts can add what they carry.
using System;
using System.Collections.Generic;

namespace PassMan.Client.ServiceModels
{
    public partial class SCredential
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }
    }

    public partial class SCredentialGroup
    {
        public List<SCredentialGroup> Children { get; set; } = new List<SCredentialGroup>();

        public List<SCredential> Credentials { get; set; } = new List<SCredential>();

        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
