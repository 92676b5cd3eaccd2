using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class AllowSystemActorOnUserNotifications : Migration
    {
    }
}
