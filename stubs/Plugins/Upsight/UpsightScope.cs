// Stand-in for the Upsight milestone scopes the game records (named as Upsight receives them).
public enum UpsightScope
{
	account_menu,
	account_menu_test,
	character_level,
	character_lose_battle,
	character_reach_chapter,
	player_return_to_camp,
	player_expedition_less_than_two_times,
	player_pvp_less_than_two_times,
	player_dungeon_less_than_two_times,
	player_pvp_first_loss,
	player_pvp_tenth_loss,
	player_pve_first_loss_easy,
	player_pve_first_loss_medium,
	player_pve_first_loss_hard,
	player_pve_loss_in_a_row,
	player_gacha_bronze_chestamount_10,
	player_gacha_silver_chestamount_10,
	player_gacha_gold_chestamount_10
}
