using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace BririNia.Persistence.Migrations;

public partial class AddRevisionPortfolioUserNotifications : Migration { }
