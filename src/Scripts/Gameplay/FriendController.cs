global using FriendController = FriendDataController;
