using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    partial class CertContextModelSnapshot : ModelSnapshot
    {
    }
}
