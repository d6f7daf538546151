#pragma warning disable 1591

namespace Bravodex {
	
	
	public partial class Resource
	{
		public partial class String
		{
			
			public const int abc_action_bar_home_description = 2131690106;
			
			public const int abc_action_bar_up_description = 2131690107;
			
			public const int abc_action_menu_overflow_description = 2131690108;
			
			public const int abc_action_mode_done = 2131690109;
			
			public const int abc_activitychooserview_choose_application = 2131690111;
			
			public const int abc_activity_chooser_view_see_all = 2131690110;
			
			public const int abc_capital_off = 2131690112;
			
			public const int abc_capital_on = 2131690113;
			
			public const int abc_menu_alt_shortcut_label = 2131690114;
			
			public const int abc_menu_ctrl_shortcut_label = 2131690115;
			
			public const int abc_menu_delete_shortcut_label = 2131690116;
			
			public const int abc_menu_enter_shortcut_label = 2131690117;
			
			public const int abc_menu_function_shortcut_label = 2131690118;
			
			public const int abc_menu_meta_shortcut_label = 2131690119;
			
			public const int abc_menu_shift_shortcut_label = 2131690120;
			
			public const int abc_menu_space_shortcut_label = 2131690121;
			
			public const int abc_menu_sym_shortcut_label = 2131690122;
			
			public const int abc_prepend_shortcut_label = 2131690123;
			
			public const int abc_searchview_description_clear = 2131690125;
			
			public const int abc_searchview_description_query = 2131690126;
			
			public const int abc_searchview_description_search = 2131690127;
			
			public const int abc_searchview_description_submit = 2131690128;
			
			public const int abc_searchview_description_voice = 2131690129;
			
			public const int abc_search_hint = 2131690124;
			
			public const int abc_shareactionprovider_share_with = 2131690130;
			
			public const int abc_shareactionprovider_share_with_application = 2131690131;
			
			public const int abc_toolbar_collapse_description = 2131690132;
			
			public const int About_Copyright1 = 2131689472;
			
			public const int About_Copyright2 = 2131689473;
			
			public const int About_HelpTips = 2131689474;
			
			public const int About_PrivacyPolicy = 2131689475;
			
			public const int About_TellFriend = 2131689476;
			
			public const int About_Version = 2131689477;
			
			public const int Achievements_Update = 2131689588;
			
			public const int AchieveMsg1 = 2131689478;
			
			public const int AchieveMsg2 = 2131689479;
			
			public const int AchieveMsg3 = 2131689480;
			
			public const int AchieveMsg4 = 2131689481;
			
			public const int AchieveTitle100 = 2131689482;
			
			public const int AchieveTitle110 = 2131689483;
			
			public const int AchieveTitle120 = 2131689484;
			
			public const int AchieveTitle125 = 2131689485;
			
			public const int AchieveTitle130 = 2131689486;
			
			public const int AchieveTitle140 = 2131689487;
			
			public const int AchieveTitle145 = 2131689488;
			
			public const int AchieveTitle150 = 2131689489;
			
			public const int AchieveTitle160 = 2131689490;
			
			public const int AchieveTitle170 = 2131689491;
			
			public const int AchieveTitle175 = 2131689492;
			
			public const int AchieveTitle180 = 2131689493;
			
			public const int AchieveTitle190 = 2131689494;
			
			public const int AchieveTitle200 = 2131689495;
			
			public const int AchieveTitle210 = 2131689496;
			
			public const int AchieveTitle220 = 2131689497;
			
			public const int AchieveTitle230 = 2131689498;
			
			public const int AchieveTitle240 = 2131689499;
			
			public const int AchieveTitle250 = 2131689500;
			
			public const int AchieveTitle260 = 2131689501;
			
			public const int AchieveTitle270 = 2131689502;
			
			public const int AchieveTitle280 = 2131689503;
			
			public const int AchieveTitle290 = 2131689504;
			
			public const int AchieveTitle300 = 2131689505;
			
			public const int AchieveTitle310 = 2131689506;
			
			public const int AchieveTitle320 = 2131689507;
			
			public const int AchieveTitle330 = 2131689508;
			
			public const int AchieveTitle340 = 2131689509;
			
			public const int AchieveTitle350 = 2131689510;
			
			public const int AchieveTitle355 = 2131689511;
			
			public const int AchieveTitle360 = 2131689512;
			
			public const int AchieveTitle365 = 2131689513;
			
			public const int AchieveTitle370 = 2131689514;
			
			public const int AchieveTitle380 = 2131689515;
			
			public const int AchieveTitle390 = 2131689516;
			
			public const int AchieveTitle400 = 2131689517;
			
			public const int AchieveTitle410 = 2131689518;
			
			public const int AchieveTitle420 = 2131689519;
			
			public const int AchieveTitle430 = 2131689520;
			
			public const int AchieveTitle435 = 2131689521;
			
			public const int AchieveTitle440 = 2131689522;
			
			public const int AchieveTitle450 = 2131689523;
			
			public const int AchieveTitle460 = 2131689524;
			
			public const int AchieveTitle470 = 2131689525;
			
			public const int AchieveTitle480 = 2131689526;
			
			public const int AchieveTitle490 = 2131689527;
			
			public const int AchieveTitle500 = 2131689528;
			
			public const int AchieveTitle510 = 2131689529;
			
			public const int AchieveTitle520 = 2131689530;
			
			public const int AchieveTitle530 = 2131689531;
			
			public const int AchieveTitle540 = 2131689532;
			
			public const int AchieveTitle550 = 2131689533;
			
			public const int AchieveTitle90 = 2131689534;
			
			public const int AchieveURL100 = 2131689535;
			
			public const int AchieveURL110 = 2131689536;
			
			public const int AchieveURL120 = 2131689537;
			
			public const int AchieveURL125 = 2131689538;
			
			public const int AchieveURL130 = 2131689539;
			
			public const int AchieveURL140 = 2131689540;
			
			public const int AchieveURL145 = 2131689541;
			
			public const int AchieveURL150 = 2131689542;
			
			public const int AchieveURL160 = 2131689543;
			
			public const int AchieveURL170 = 2131689544;
			
			public const int AchieveURL175 = 2131689545;
			
			public const int AchieveURL180 = 2131689546;
			
			public const int AchieveURL190 = 2131689547;
			
			public const int AchieveURL200 = 2131689548;
			
			public const int AchieveURL210 = 2131689549;
			
			public const int AchieveURL220 = 2131689550;
			
			public const int AchieveURL230 = 2131689551;
			
			public const int AchieveURL240 = 2131689552;
			
			public const int AchieveURL250 = 2131689553;
			
			public const int AchieveURL260 = 2131689554;
			
			public const int AchieveURL270 = 2131689555;
			
			public const int AchieveURL280 = 2131689556;
			
			public const int AchieveURL290 = 2131689557;
			
			public const int AchieveURL300 = 2131689558;
			
			public const int AchieveURL310 = 2131689559;
			
			public const int AchieveURL320 = 2131689560;
			
			public const int AchieveURL330 = 2131689561;
			
			public const int AchieveURL340 = 2131689562;
			
			public const int AchieveURL350 = 2131689563;
			
			public const int AchieveURL355 = 2131689564;
			
			public const int AchieveURL360 = 2131689565;
			
			public const int AchieveURL365 = 2131689566;
			
			public const int AchieveURL370 = 2131689567;
			
			public const int AchieveURL380 = 2131689568;
			
			public const int AchieveURL390 = 2131689569;
			
			public const int AchieveURL400 = 2131689570;
			
			public const int AchieveURL410 = 2131689571;
			
			public const int AchieveURL420 = 2131689572;
			
			public const int AchieveURL430 = 2131689573;
			
			public const int AchieveURL435 = 2131689574;
			
			public const int AchieveURL440 = 2131689575;
			
			public const int AchieveURL450 = 2131689576;
			
			public const int AchieveURL460 = 2131689577;
			
			public const int AchieveURL470 = 2131689578;
			
			public const int AchieveURL480 = 2131689579;
			
			public const int AchieveURL490 = 2131689580;
			
			public const int AchieveURL500 = 2131689581;
			
			public const int AchieveURL510 = 2131689582;
			
			public const int AchieveURL520 = 2131689583;
			
			public const int AchieveURL530 = 2131689584;
			
			public const int AchieveURL540 = 2131689585;
			
			public const int AchieveURL550 = 2131689586;
			
			public const int AchieveURL90 = 2131689587;
			
			public const int Advert_FindOutMore = 2131689589;
			
			public const int AlreadyRegisteredNeedPincode = 2131689590;
			
			public const int AnyMode = 2131689591;
			
			public const int api_return = 2131690133;
			
			public const int appbar_scrolling_view_behavior = 2131690134;
			
			public const int ApplicationName = 2131689592;
			
			public const int apprentice = 2131690135;
			
			public const int AreYouSure = 2131689593;
			
			public const int Back = 2131689596;
			
			public const int BLEneedsLocation = 2131689594;
			
			public const int Bluetooth = 2131689597;
			
			public const int bottomsheet_action_expand_halfway = 2131690137;
			
			public const int bottom_sheet_behavior = 2131690136;
			
			public const int BT5SupportCheck = 2131689595;
			
			public const int BusySuppPrep = 2131689598;
			
			public const int Calculating = 2131689621;
			
			public const int Cal_Complete = 2131689599;
			
			public const int Cal_EmailSupp = 2131689600;
			
			public const int Cal_FaceDown = 2131689602;
			
			public const int Cal_FaceUp = 2131689603;
			
			public const int Cal_FAQ = 2131689601;
			
			public const int Cal_Help = 2131689604;
			
			public const int Cal_HoldStill = 2131689605;
			
			public const int Cal_KeepTrying = 2131689606;
			
			public const int Cal_LetsCal = 2131689607;
			
			public const int Cal_MovementDetected = 2131689608;
			
			public const int Cal_Moving1 = 2131689609;
			
			public const int Cal_Moving2 = 2131689610;
			
			public const int Cal_Moving3 = 2131689611;
			
			public const int Cal_Moving4 = 2131689612;
			
			public const int Cal_PleaseWait = 2131689613;
			
			public const int Cal_Side1 = 2131689614;
			
			public const int Cal_SideX = 2131689615;
			
			public const int Cal_Stationary = 2131689616;
			
			public const int Cal_Video = 2131689617;
			
			public const int Cal_Video_Text = 2131689618;
			
			public const int Cal_WrongSide = 2131689619;
			
			public const int Cal_WrongSide1 = 2131689620;
			
			public const int Cancel = 2131689622;
			
			public const int CaseDim_Question1 = 2131689623;
			
			public const int CaseDim_Question2 = 2131689624;
			
			public const int CaseDim_Question3 = 2131689625;
			
			public const int CaseDim_QuestionAlt = 2131689626;
			
			public const int character_counter_content_description = 2131690138;
			
			public const int character_counter_overflowed_content_description = 2131690139;
			
			public const int character_counter_pattern = 2131690140;
			
			public const int Checks_Accel_NF = 2131689629;
			
			public const int Checks_Accel_OK = 2131689630;
			
			public const int Checks_Accel_Req = 2131689631;
			
			public const int Checks_AccGyrExplain = 2131689628;
			
			public const int Checks_BLE_Explain = 2131689632;
			
			public const int Checks_BLE_NF = 2131689633;
			
			public const int Checks_BLE_OK = 2131689634;
			
			public const int Checks_Gyro_NF = 2131689635;
			
			public const int Checks_Gyro_OK = 2131689636;
			
			public const int Checks_Gyro_Req = 2131689637;
			
			public const int Checks_Bravodex = 2131689638;
			
			public const int Checks_Phone = 2131689639;
			
			public const int Checks_Title = 2131689640;
			
			public const int Check_Your_Email = 2131689627;
			
			public const int chip_text = 2131690141;
			
			public const int clear_text_end_icon_content_description = 2131690142;
			
			public const int Confidence = 2131689641;
			
			public const int copy_toast_msg = 2131690143;
			
			public const int Critique_1 = 2131689642;
			
			public const int Critique_10 = 2131689643;
			
			public const int Critique_16 = 2131689644;
			
			public const int Critique_17 = 2131689645;
			
			public const int Critique_2 = 2131689646;
			
			public const int Critique_20 = 2131689647;
			
			public const int Critique_21 = 2131689648;
			
			public const int Critique_22 = 2131689649;
			
			public const int Critique_23 = 2131689650;
			
			public const int Critique_24 = 2131689651;
			
			public const int Critique_25 = 2131689652;
			
			public const int Critique_3 = 2131689653;
			
			public const int Critique_4 = 2131689654;
			
			public const int Critique_5 = 2131689655;
			
			public const int Critique_6 = 2131689656;
			
			public const int Critique_7 = 2131689657;
			
			public const int Critique_8 = 2131689658;
			
			public const int Critique_9 = 2131689659;
			
			public const int Critique_MeasuringTip = 2131689660;
			
			public const int Critique_Oops = 2131689661;
			
			public const int Critique_UnexpectedResult = 2131689662;
			
			public const int Critique_XofY = 2131689663;
			
			public const int DblTap1 = 2131689664;
			
			public const int DblTap2 = 2131689665;
			
			public const int DblTap3 = 2131689666;
			
			public const int DblTapLevel = 2131689667;
			
			public const int Delete = 2131689668;
			
			public const int DeleteSavedMeas = 2131689669;
			
			public const int Depth = 2131689670;
			
			public const int Dims = 2131689671;
			
			public const int DimsVsLabels = 2131689672;
			
			public const int Distance = 2131689673;
			
			public const int distance_measured = 2131690144;
			
			public const int Done = 2131689674;
			
			public const int DontShow = 2131689675;
			
			public const int DontWarn = 2131689676;
			
			public const int Edit = 2131689677;
			
			public const int error_icon_content_description = 2131690145;
			
			public const int expert = 2131690146;
			
			public const int exposed_dropdown_menu_content_description = 2131690147;
			
			public const int fab_transformation_scrim_behavior = 2131690148;
			
			public const int fab_transformation_sheet_behavior = 2131690149;
			
			public const int facebook_app_id = 2131690150;
			
			public const int fallback_menu_item_copy_link = 2131690151;
			
			public const int fallback_menu_item_open_in_browser = 2131690152;
			
			public const int fallback_menu_item_share_link = 2131690153;
			
			public const int FollowTips = 2131689678;
			
			public const int FreeTrial = 2131689679;
			
			public const int FreeTrialFailed = 2131689680;
			
			public const int FreeTrialGranted = 2131689681;
			
			public const int GoNow = 2131689682;
			
			public const int Good = 2131689683;
			
			public const int good_job_1 = 2131690154;
			
			public const int good_job_2 = 2131690155;
			
			public const int good_job_3 = 2131690156;
			
			public const int good_job_4 = 2131690157;
			
			public const int good_job_5 = 2131690158;
			
			public const int good_job_6 = 2131690159;
			
			public const int good_job_7 = 2131690160;
			
			public const int good_measurements = 2131690161;
			
			public const int GotIt = 2131689684;
			
			public const int Great = 2131689685;
			
			public const int group_2d = 2131690162;
			
			public const int group_3d = 2131690163;
			
			public const int HappyConfused = 2131689686;
			
			public const int HappyHappy = 2131689687;
			
			public const int HappyHowFeel = 2131689688;
			
			public const int HappyUnhappy = 2131689689;
			
			public const int Help_UIGuide = 2131689690;
			
			public const int HideWarnings = 2131689691;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131690164;
			
			public const int HoldStill = 2131689692;
			
			public const int icon_content_description = 2131690165;
			
			public const int image_credit = 2131690166;
			
			public const int IntroBravodex = 2131689693;
			
			public const int Invalid = 2131689694;
			
			public const int item_view_role_description = 2131690167;
			
			public const int journeyman = 2131690168;
			
			public const int keep_moasuring = 2131690169;
			
			public const int Labels = 2131689695;
			
			public const int Later = 2131689696;
			
			public const int LearnMore = 2131689697;
			
			public const int Length = 2131689698;
			
			public const int Level = 2131689699;
			
			public const int Login = 2131689700;
			
			public const int Login_failed = 2131689701;
			
			public const int LowBattery = 2131689702;
			
			public const int LowerSensitivity = 2131689703;
			
			public const int master = 2131690170;
			
			public const int material_clock_display_divider = 2131690171;
			
			public const int material_clock_toggle_content_description = 2131690172;
			
			public const int material_hour_selection = 2131690173;
			
			public const int material_hour_suffix = 2131690174;
			
			public const int material_minute_selection = 2131690175;
			
			public const int material_minute_suffix = 2131690176;
			
			public const int material_slider_range_end = 2131690177;
			
			public const int material_slider_range_start = 2131690178;
			
			public const int material_timepicker_am = 2131690179;
			
			public const int material_timepicker_clock_mode_description = 2131690180;
			
			public const int material_timepicker_hour = 2131690181;
			
			public const int material_timepicker_minute = 2131690182;
			
			public const int material_timepicker_pm = 2131690183;
			
			public const int material_timepicker_select_time = 2131690184;
			
			public const int material_timepicker_text_input_mode_description = 2131690185;
			
			public const int MaxSensitivity = 2131689736;
			
			public const int MeasurementFeedback = 2131689752;
			
			public const int MeasureUsing = 2131689737;
			
			public const int Measure_Angle = 2131689738;
			
			public const int Measure_Average = 2131689739;
			
			public const int Measure_Connect = 2131689740;
			
			public const int Measure_Distance = 2131689741;
			
			public const int Measure_FinishButton = 2131689742;
			
			public const int Measure_Measuring = 2131689743;
			
			public const int Measure_Move = 2131689744;
			
			public const int Measure_Pause = 2131689745;
			
			public const int Measure_PositionHold = 2131689746;
			
			public const int Measure_Radius = 2131689747;
			
			public const int Measure_Search = 2131689748;
			
			public const int Measure_StartButton = 2131689749;
			
			public const int Measure_StartMove = 2131689750;
			
			public const int Measure_Wait = 2131689751;
			
			public const int medium = 2131690186;
			
			public const int MMO_ArcChordLength = 2131689704;
			
			public const int MMO_ArcSegmentArea = 2131689705;
			
			public const int MMO_AutoMode = 2131689706;
			
			public const int MMO_BestFit = 2131689707;
			
			public const int MMO_ClosePathEnds = 2131689709;
			
			public const int MMO_CSV = 2131689708;
			
			public const int MMO_DefaultEMail = 2131689712;
			
			public const int MMO_DXF = 2131689710;
			
			public const int MMO_DXF_2D = 2131689711;
			
			public const int MMO_E2E = 2131689713;
			
			public const int MMO_EMailFile = 2131689714;
			
			public const int MMO_FlatHorizon = 2131689720;
			
			public const int MMO_FP_ButtonText = 2131689715;
			
			public const int MMO_FP_DistanceSteps = 2131689716;
			
			public const int MMO_FP_StepDistance = 2131689717;
			
			public const int MMO_FP_StepDuration = 2131689718;
			
			public const int MMO_FP_TimeSteps = 2131689719;
			
			public const int mmo_help_arc = 2131690187;
			
			public const int mmo_help_auto2d = 2131690188;
			
			public const int mmo_help_auto3d = 2131690189;
			
			public const int mmo_help_autoignore = 2131690190;
			
			public const int mmo_help_autojoin = 2131690191;
			
			public const int mmo_help_circle = 2131690192;
			
			public const int mmo_help_e2e = 2131690193;
			
			public const int mmo_help_flathori = 2131690194;
			
			public const int mmo_help_flightpoints = 2131690195;
			
			public const int mmo_help_lastleg = 2131690196;
			
			public const int mmo_help_linelabels = 2131690197;
			
			public const int mmo_help_notchhori = 2131690198;
			
			public const int mmo_help_p2p = 2131690199;
			
			public const int mmo_help_perp = 2131690200;
			
			public const int mmo_help_showconf = 2131690201;
			
			public const int mmo_help_showerror = 2131690202;
			
			public const int mmo_help_smoothcurves = 2131690203;
			
			public const int mmo_help_squareup = 2131690204;
			
			public const int mmo_help_squareup_strength = 2131690205;
			
			public const int MMO_LastLeg = 2131689721;
			
			public const int MMO_NotchHorizon = 2131689722;
			
			public const int MMO_OutputFormat = 2131689723;
			
			public const int MMO_OutputMode = 2131689724;
			
			public const int MMO_Output_ButtonText = 2131689725;
			
			public const int MMO_P2P = 2131689726;
			
			public const int MMO_PDF = 2131689727;
			
			public const int MMO_Perimeter = 2131689729;
			
			public const int MMO_Perpendicular = 2131689730;
			
			public const int MMO_PlanView = 2131689731;
			
			public const int MMO_PNG = 2131689728;
			
			public const int MMO_SaveFile = 2131689732;
			
			public const int MMO_ShowConfidence = 2131689733;
			
			public const int MMO_ShowError = 2131689734;
			
			public const int MMO_SmoothCurves = 2131689735;
			
			public const int mmo_squareup_strength = 2131690206;
			
			public const int BravodexONE = 2131689753;
			
			public const int BravodexStick = 2131689754;
			
			public const int Bravodex_Account = 2131689755;
			
			public const int Bravodex_Account_NotLoggedIn = 2131689756;
			
			public const int Bravodex_Dev = 2131689757;
			
			public const int Bravodex_No_Data = 2131689758;
			
			public const int ModePrompt = 2131689780;
			
			public const int ModeRequiresSubscription = 2131689781;
			
			public const int modes_completed = 2131690207;
			
			public const int Mode_Angle = 2131689782;
			
			public const int Mode_Arc = 2131689783;
			
			public const int Mode_Area2D = 2131689784;
			
			public const int Mode_Box3D = 2131689785;
			
			public const int Mode_Circle = 2131689786;
			
			public const int Mode_DigitalLevel = 2131689787;
			
			public const int Mode_DistanceLevel = 2131689788;
			
			public const int Mode_DistancePlumb = 2131689789;
			
			public const int Mode_ForExample = 2131689790;
			
			public const int Mode_Gradient = 2131689792;
			
			public const int Mode_Grad_Dist = 2131689791;
			
			public const int Mode_Height = 2131689793;
			
			public const int Mode_HoriVertiDistance = 2131689794;
			
			public const int Mode_InclineAngle = 2131689795;
			
			public const int Mode_IrregularCurve = 2131689796;
			
			public const int Mode_IrregularShape = 2131689797;
			
			public const int Mode_Layout = 2131689798;
			
			public const int Mode_Level = 2131689799;
			
			public const int Mode_Object = 2131689800;
			
			public const int Mode_PipeRun = 2131689801;
			
			public const int Mode_Plumb = 2131689802;
			
			public const int Mode_Points3D = 2131689803;
			
			public const int Mode_Polygon = 2131689804;
			
			public const int Mode_Rise_Run = 2131689805;
			
			public const int Mode_Space = 2131689806;
			
			public const int Mode_Thickness = 2131689807;
			
			public const int Mode_Traj3D = 2131689808;
			
			public const int Mode_WhatDoYouWant = 2131689809;
			
			public const int Module_BatteryVoltage = 2131689810;
			
			public const int Module_Connected = 2131689811;
			
			public const int Module_Connecting = 2131689812;
			
			public const int Module_Delete1_Confirm = 2131689813;
			
			public const int Module_DeleteN_Confirm = 2131689814;
			
			public const int Module_DeviceShared = 2131689815;
			
			public const int Module_FirmwareVersion = 2131689816;
			
			public const int Module_ListLinked = 2131689817;
			
			public const int Module_MeasureUsingThisDevice = 2131689818;
			
			public const int Module_RemoveThisDevice = 2131689819;
			
			public const int Module_SerialNumber = 2131689820;
			
			public const int Module_ShareThisDevice = 2131689821;
			
			public const int Module_ShareUsing = 2131689822;
			
			public const int Mod_Checking_Explain = 2131689761;
			
			public const int Mod_Checking_Failed = 2131689762;
			
			public const int Mod_Checking_OK = 2131689763;
			
			public const int Mod_Checking_RegisterNew = 2131689764;
			
			public const int Mod_Checking_Title = 2131689765;
			
			public const int Mod_Check_Email = 2131689759;
			
			public const int Mod_Check_Password = 2131689760;
			
			public const int Mod_EnterPassword = 2131689766;
			
			public const int Mod_Login_Diff = 2131689767;
			
			public const int Mod_Login_Here = 2131689768;
			
			public const int Mod_Login_Title = 2131689769;
			
			public const int Mod_BravodexNeeded1 = 2131689770;
			
			public const int Mod_BravodexNeeded2 = 2131689771;
			
			public const int Mod_BravodexNeeded3 = 2131689772;
			
			public const int Mod_Password_Reset = 2131689773;
			
			public const int Mod_Register_Address = 2131689774;
			
			public const int Mod_Register_Here = 2131689775;
			
			public const int Mod_Register_Name = 2131689776;
			
			public const int Mod_Register_Password = 2131689777;
			
			public const int Mod_Register_Title = 2131689778;
			
			public const int Mod_Resend_Verify = 2131689779;
			
			public const int mpro_download = 2131690208;
			
			public const int mpro_label_exist = 2131690209;
			
			public const int mpro_label_new = 2131690210;
			
			public const int mpro_text_exist = 2131690211;
			
			public const int mpro_text_new = 2131690212;
			
			public const int mtrl_badge_numberless_content_description = 2131690213;
			
			public const int mtrl_chip_close_icon_content_description = 2131690214;
			
			public const int mtrl_exceed_max_badge_number_content_description = 2131690215;
			
			public const int mtrl_exceed_max_badge_number_suffix = 2131690216;
			
			public const int mtrl_picker_a11y_next_month = 2131690217;
			
			public const int mtrl_picker_a11y_prev_month = 2131690218;
			
			public const int mtrl_picker_announce_current_selection = 2131690219;
			
			public const int mtrl_picker_cancel = 2131690220;
			
			public const int mtrl_picker_confirm = 2131690221;
			
			public const int mtrl_picker_date_header_selected = 2131690222;
			
			public const int mtrl_picker_date_header_title = 2131690223;
			
			public const int mtrl_picker_date_header_unselected = 2131690224;
			
			public const int mtrl_picker_day_of_week_column_header = 2131690225;
			
			public const int mtrl_picker_invalid_format = 2131690226;
			
			public const int mtrl_picker_invalid_format_example = 2131690227;
			
			public const int mtrl_picker_invalid_format_use = 2131690228;
			
			public const int mtrl_picker_invalid_range = 2131690229;
			
			public const int mtrl_picker_navigate_to_year_description = 2131690230;
			
			public const int mtrl_picker_out_of_range = 2131690231;
			
			public const int mtrl_picker_range_header_only_end_selected = 2131690232;
			
			public const int mtrl_picker_range_header_only_start_selected = 2131690233;
			
			public const int mtrl_picker_range_header_selected = 2131690234;
			
			public const int mtrl_picker_range_header_title = 2131690235;
			
			public const int mtrl_picker_range_header_unselected = 2131690236;
			
			public const int mtrl_picker_save = 2131690237;
			
			public const int mtrl_picker_text_input_date_hint = 2131690238;
			
			public const int mtrl_picker_text_input_date_range_end_hint = 2131690239;
			
			public const int mtrl_picker_text_input_date_range_start_hint = 2131690240;
			
			public const int mtrl_picker_text_input_day_abbr = 2131690241;
			
			public const int mtrl_picker_text_input_month_abbr = 2131690242;
			
			public const int mtrl_picker_text_input_year_abbr = 2131690243;
			
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131690244;
			
			public const int mtrl_picker_toggle_to_day_selection = 2131690245;
			
			public const int mtrl_picker_toggle_to_text_input_mode = 2131690246;
			
			public const int mtrl_picker_toggle_to_year_selection = 2131690247;
			
			public const int NameFilter = 2131689823;
			
			public const int NeedACCGYR = 2131689824;
			
			public const int NeedBLE = 2131689825;
			
			public const int Next = 2131689826;
			
			public const int Next_Dim = 2131689827;
			
			public const int No = 2131689828;
			
			public const int NoFilter = 2131689829;
			
			public const int NoLabels = 2131689830;
			
			public const int NormalSensitivity = 2131689831;
			
			public const int NotAvailable = 2131689832;
			
			public const int novice = 2131690248;
			
			public const int number_measurements = 2131690249;
			
			public const int Objects3D = 2131689833;
			
			public const int Ok = 2131689834;
			
			public const int Oops_that_didnt_work = 2131689835;
			
			public const int overlay_univ_avgclear = 2131690250;
			
			public const int overlay_univ_avgframe = 2131690251;
			
			public const int overlay_univ_avginfo = 2131690252;
			
			public const int overlay_univ_avgsave = 2131690253;
			
			public const int overlay_univ_lastresult = 2131690254;
			
			public const int overlay_univ_lhrh = 2131690255;
			
			public const int overlay_univ_modeback = 2131690256;
			
			public const int overlay_univ_prevresult = 2131690257;
			
			public const int overlay_univ_resclear = 2131690258;
			
			public const int overlay_univ_resinfo = 2131690259;
			
			public const int overlay_univ_settings = 2131690260;
			
			public const int overlay_univ_start = 2131690261;
			
			public const int overlay_univ_start_init = 2131690262;
			
			public const int overlay_univ_tut_avg_save = 2131690263;
			
			public const int overlay_univ_tut_avg_white = 2131690264;
			
			public const int overlay_univ_tut_avg_yellow = 2131690265;
			
			public const int overlay_univ_tut_reswhite = 2131690277;
			
			public const int overlay_univ_tut_reswhite2 = 2131690278;
			
			public const int overlay_univ_tut_res_animation = 2131690266;
			
			public const int overlay_univ_tut_res_clear = 2131690267;
			
			public const int overlay_univ_tut_res_happy = 2131690268;
			
			public const int overlay_univ_tut_res_info = 2131690269;
			
			public const int overlay_univ_tut_res_move4sec = 2131690270;
			
			public const int overlay_univ_tut_res_pause1 = 2131690271;
			
			public const int overlay_univ_tut_res_pause2 = 2131690272;
			
			public const int overlay_univ_tut_res_step4sec = 2131690273;
			
			public const int overlay_univ_tut_res_tiltrot = 2131690274;
			
			public const int overlay_univ_tut_res_unexp_move = 2131690275;
			
			public const int overlay_univ_tut_res_unhappy = 2131690276;
			
			public const int overlay_univ_tut_start_2 = 2131690279;
			
			public const int overlay_univ_video = 2131690280;
			
			public const int Pair_Selected = 2131689836;
			
			public const int Pair_Title = 2131689837;
			
			public const int Pair_watch_video = 2131689838;
			
			public const int password_toggle_content_description = 2131690281;
			
			public const int path_password_eye = 2131690282;
			
			public const int path_password_eye_mask_strike_through = 2131690283;
			
			public const int path_password_eye_mask_visible = 2131690284;
			
			public const int path_password_strike_through = 2131690285;
			
			public const int PermissionBLE = 2131689839;
			
			public const int Permissions = 2131689840;
			
			public const int Phone = 2131689841;
			
			public const int Pincode = 2131689842;
			
			public const int Play = 2131689843;
			
			public const int PleaseSelect = 2131689844;
			
			public const int promoCheckEmail = 2131690286;
			
			public const int promoConfirmEmail = 2131690287;
			
			public const int promoEmail = 2131690288;
			
			public const int promoFirstName = 2131690289;
			
			public const int promoLastName = 2131690290;
			
			public const int promoNeedName = 2131690291;
			
			public const int promoSignedup = 2131690292;
			
			public const int promoTextMain = 2131690293;
			
			public const int Rate_Rate = 2131689845;
			
			public const int Rate_Text = 2131689846;
			
			public const int Rate_Text_A = 2131689847;
			
			public const int Rate_Text_B = 2131689848;
			
			public const int Rate_Text_B_alt = 2131689849;
			
			public const int Rate_Text_C = 2131689850;
			
			public const int Rate_Text_D = 2131689851;
			
			public const int Rate_Text_E = 2131689852;
			
			public const int Rate_Text_F = 2131689853;
			
			public const int read_on_wikipedia = 2131690294;
			
			public const int Register = 2131689854;
			
			public const int RegisterExplain = 2131689855;
			
			public const int RegisterNote = 2131689856;
			
			public const int RegisterWhyNeedAccount = 2131689857;
			
			public const int Register_email_used = 2131689860;
			
			public const int Register_failed = 2131689861;
			
			public const int Register_Reset_Password = 2131689858;
			
			public const int Register_Verify_Email = 2131689859;
			
			public const int Replay = 2131689862;
			
			public const int Reset = 2131689863;
			
			public const int Restore = 2131689864;
			
			public const int RestoredMeasurements = 2131689865;
			
			public const int Result = 2131689866;
			
			public const int resume = 2131690295;
			
			public const int Save = 2131689869;
			
			public const int SavedFile = 2131689884;
			
			public const int Save_AllDeleted = 2131689870;
			
			public const int Save_ConfirmDeleteAll = 2131689871;
			
			public const int Save_DeleteAll = 2131689872;
			
			public const int Save_Edit = 2131689873;
			
			public const int Save_EnterTitle = 2131689874;
			
			public const int Save_MadeWithBravodex = 2131689875;
			
			public const int Save_BravodexMeasurements = 2131689876;
			
			public const int Save_NavBar = 2131689877;
			
			public const int Save_New = 2131689878;
			
			public const int Save_PrintPageNum = 2131689879;
			
			public const int Save_Saved = 2131689880;
			
			public const int Save_ShareUsing = 2131689881;
			
			public const int Save_ShowDateTime = 2131689882;
			
			public const int Save_TitleHint = 2131689883;
			
			public const int search_menu_title = 2131690296;
			
			public const int SM_Legacy = 2131689867;
			
			public const int SM_LegacyFind = 2131689868;
			
			public const int SensitivityCheck = 2131689885;
			
			public const int SensitivityWarning = 2131689886;
			
			public const int Settings = 2131689887;
			
			public const int SettingsCircleResultMode = 2131689893;
			
			public const int SettingsCRM_ArcAngle = 2131689888;
			
			public const int SettingsCRM_ArcLength = 2131689889;
			
			public const int SettingsCRM_Circumference = 2131689890;
			
			public const int SettingsCRM_Diameter = 2131689891;
			
			public const int SettingsCRM_Radius = 2131689892;
			
			public const int Settings_About = 2131689894;
			
			public const int Settings_Achievements = 2131689895;
			
			public const int Settings_AutoFinish = 2131689896;
			
			public const int Settings_BleDevice = 2131689897;
			
			public const int Settings_BleNotAvailable = 2131689898;
			
			public const int Settings_Calibration = 2131689899;
			
			public const int Settings_Connected = 2131689900;
			
			public const int Settings_ContactBravodex = 2131689901;
			
			public const int Settings_MMO = 2131689902;
			
			public const int Settings_Bravodex_Accessory = 2131689903;
			
			public const int Settings_NotConnected = 2131689904;
			
			public const int Settings_ObjectP2P = 2131689905;
			
			public const int Settings_PhoneDimensions = 2131689906;
			
			public const int Settings_ResetConfirm = 2131689907;
			
			public const int Settings_ResetDefaults = 2131689908;
			
			public const int Settings_ResetDone = 2131689909;
			
			public const int Settings_ResetSub = 2131689910;
			
			public const int Settings_SavedMeasOptions = 2131689911;
			
			public const int Settings_Sensitivity = 2131689912;
			
			public const int Settings_Sounds = 2131689913;
			
			public const int Settings_Status = 2131689914;
			
			public const int Settings_Support = 2131689915;
			
			public const int Settings_Tips = 2131689916;
			
			public const int Settings_Tutorial = 2131689917;
			
			public const int Settings_Units = 2131689918;
			
			public const int Settings_UnitsChoose = 2131689919;
			
			public const int Shapes2D = 2131689920;
			
			public const int ShowAllTips = 2131689921;
			
			public const int ShowAllTipsHelp = 2131689922;
			
			public const int ShowMeasurementsForMode = 2131689923;
			
			public const int ShowWarnings = 2131689924;
			
			public const int skill_level = 2131690297;
			
			public const int skill_out_of_100 = 2131690298;
			
			public const int Skip = 2131689925;
			
			public const int StartFinishError = 2131689926;
			
			public const int start_moasuring = 2131690299;
			
			public const int status_bar_notification_info_overflow = 2131690300;
			
			public const int strong = 2131690301;
			
			public const int Submit = 2131689927;
			
			public const int Subscribe = 2131689928;
			
			public const int SubscribeEmail = 2131689929;
			
			public const int SubscribeEmailFail = 2131689930;
			
			public const int SubscriptionNeeded = 2131689931;
			
			public const int Support_Accuracy = 2131689932;
			
			public const int support_anonID = 2131690302;
			
			public const int Support_Category = 2131689933;
			
			public const int Support_Email = 2131689934;
			
			public const int Support_Export = 2131689935;
			
			public const int support_last_calibration = 2131690303;
			
			public const int support_last_measurement = 2131690304;
			
			public const int Support_Measurement = 2131689936;
			
			public const int Support_Bravodex = 2131689937;
			
			public const int Support_Other = 2131689938;
			
			public const int Support_Question = 2131689939;
			
			public const int Support_QuestionHint = 2131689940;
			
			public const int Support_Select = 2131689941;
			
			public const int support_select_data = 2131690305;
			
			public const int support_sendmail = 2131690306;
			
			public const int support_subject = 2131690307;
			
			public const int Support_Subscription = 2131689942;
			
			public const int Support_Suggestion = 2131689943;
			
			public const int support_text = 2131690308;
			
			public const int suspend = 2131690309;
			
			public const int suspend_return_to_last = 2131690310;
			
			public const int SwitchOnBravodexUSB = 2131689944;
			
			public const int TellFriend_FollowTw = 2131689945;
			
			public const int TellFriend_LikeFB = 2131689946;
			
			public const int TellFriend_RateReview = 2131689947;
			
			public const int TellFriend_Share = 2131689948;
			
			public const int TellFriend_ShareText = 2131689949;
			
			public const int TipsHeading0 = 2131689950;
			
			public const int TipsHeading1 = 2131689951;
			
			public const int TipsHeading10 = 2131689952;
			
			public const int TipsHeading2 = 2131689953;
			
			public const int TipsHeading3 = 2131689954;
			
			public const int TipsHeading4 = 2131689955;
			
			public const int TipsHeading5 = 2131689956;
			
			public const int TipsHeading6 = 2131689957;
			
			public const int TipsHeading7 = 2131689958;
			
			public const int TipsHeading8 = 2131689959;
			
			public const int TipsHeading9 = 2131689960;
			
			public const int TipsMessage0 = 2131689961;
			
			public const int TipsMessage1 = 2131689962;
			
			public const int TipsMessage10 = 2131689963;
			
			public const int TipsMessage2 = 2131689964;
			
			public const int TipsMessage3 = 2131689965;
			
			public const int TipsMessage4 = 2131689966;
			
			public const int TipsMessage5 = 2131689967;
			
			public const int TipsMessage6 = 2131689968;
			
			public const int TipsMessage7 = 2131689969;
			
			public const int TipsMessage8 = 2131689970;
			
			public const int TipsMessage9 = 2131689971;
			
			public const int tools_autoignore = 2131690311;
			
			public const int tools_autoignore_undo = 2131690312;
			
			public const int tools_autosquareup = 2131690313;
			
			public const int tools_delete = 2131690314;
			
			public const int tools_extrap1 = 2131690315;
			
			public const int tools_extrap2 = 2131690316;
			
			public const int tools_ignore1 = 2131690317;
			
			public const int tools_ignore2 = 2131690318;
			
			public const int tools_join1 = 2131690319;
			
			public const int tools_join2 = 2131690320;
			
			public const int tools_reset = 2131690321;
			
			public const int tools_squareup = 2131690322;
			
			public const int tools_squareup2 = 2131690323;
			
			public const int tools_squareupjoin = 2131690324;
			
			public const int tools_squareupjoin2 = 2131690325;
			
			public const int tools_tools = 2131690326;
			
			public const int tools_wall_extrap = 2131690327;
			
			public const int tools_wall_extrap_undo = 2131690328;
			
			public const int total_length = 2131690329;
			
			public const int TransferMeasurementsDialogError = 2131689972;
			
			public const int TransferMeasurementsDialogNo2020App = 2131689973;
			
			public const int TransferMeasurementsDialogTitle = 2131689974;
			
			public const int TutIntroBravodexDevice = 2131689975;
			
			public const int TutIntroBravodexDeviceMsg = 2131689976;
			
			public const int TutMenu_Question = 2131689977;
			
			public const int TutMenu_Title = 2131689978;
			
			public const int TutNoInternet = 2131689979;
			
			public const int TutObjectOnly = 2131689980;
			
			public const int TutRGM_AutoFinish = 2131689981;
			
			public const int TutRGM_Finish = 2131689982;
			
			public const int TutRGM_Flashing = 2131689983;
			
			public const int TutRGM_GreenMan = 2131689984;
			
			public const int TutRGM_MoveFast = 2131689985;
			
			public const int TutRGM_NextDim1 = 2131689986;
			
			public const int TutRGM_NextDim2 = 2131689987;
			
			public const int TutRGM_Pause1 = 2131689988;
			
			public const int TutRGM_Pause2 = 2131689989;
			
			public const int TutRGM_RedGreenMen = 2131689990;
			
			public const int TutRGM_RedMan = 2131689991;
			
			public const int tuts_completed = 2131690330;
			
			public const int TutUserTurn = 2131689992;
			
			public const int TutVideo_Action = 2131689993;
			
			public const int TutVideo_Edge2Edge = 2131689994;
			
			public const int TutVideo_How2Move = 2131689995;
			
			public const int TutVideo_Longer = 2131689996;
			
			public const int TutVideo_PhoneBack = 2131689997;
			
			public const int TutVideo_Point2Point = 2131689998;
			
			public const int TutVideo_Short = 2131689999;
			
			public const int TutWelcome = 2131690000;
			
			public const int TutWelcome1 = 2131690001;
			
			public const int TutWelcome2 = 2131690002;
			
			public const int UIG_BestFitView = 2131690003;
			
			public const int UIG_DeletePoint = 2131690004;
			
			public const int UIG_ExportButton = 2131690005;
			
			public const int UIG_Full3DView = 2131690006;
			
			public const int UIG_IgnorePoint = 2131690007;
			
			public const int UIG_LastResultHere = 2131690008;
			
			public const int UIG_MMOButton = 2131690009;
			
			public const int UIG_MoreHelp = 2131690010;
			
			public const int UIG_Pan2D = 2131690011;
			
			public const int UIG_PanLeftRight = 2131690012;
			
			public const int UIG_PanTwoFingers = 2131690013;
			
			public const int UIG_PanUpDown = 2131690014;
			
			public const int UIG_PinchZoom = 2131690015;
			
			public const int UIG_PlanView = 2131690016;
			
			public const int UIG_Resume = 2131690017;
			
			public const int UIG_Rotate = 2131690018;
			
			public const int UIG_ShowArea = 2131690019;
			
			public const int UIG_ShowPerimeter = 2131690020;
			
			public const int UIG_SkiaCanvas = 2131690021;
			
			public const int UIG_Suspend = 2131690022;
			
			public const int UIG_Tools = 2131690023;
			
			public const int UIG_ViewSavedButton = 2131690024;
			
			public const int UIG_WarningButton = 2131690025;
			
			public const int Units_Angle = 2131690026;
			
			public const int Units_Area = 2131690027;
			
			public const int Units_CurrentOption = 2131690028;
			
			public const int Units_Export = 2131690029;
			
			public const int Units_Gradient = 2131690030;
			
			public const int Units_HPWarn = 2131690031;
			
			public const int Units_Linear = 2131690032;
			
			public const int Units_MU_Angle = 2131690033;
			
			public const int Units_MU_Area = 2131690034;
			
			public const int Units_MU_Export = 2131690035;
			
			public const int Units_MU_Gradient = 2131690036;
			
			public const int Units_MU_Linear = 2131690037;
			
			public const int Units_MU_Volume = 2131690038;
			
			public const int Units_Volume = 2131690039;
			
			public const int Units_WarnArea = 2131690040;
			
			public const int Units_WarnGradient = 2131690041;
			
			public const int Units_WarnVolume = 2131690042;
			
			public const int UnlockCode = 2131690043;
			
			public const int url_adBravodexONE = 2131690333;
			
			public const int url_Android_Location = 2131690331;
			
			public const int url_export = 2131690334;
			
			public const int url_facebook = 2131690335;
			
			public const int url_facebookapp = 2131690338;
			
			public const int url_facebook_app = 2131690336;
			
			public const int url_facebook_web = 2131690337;
			
			public const int url_help = 2131690339;
			
			public const int url_help_borrow = 2131690340;
			
			public const int url_help_cal = 2131690341;
			
			public const int url_intro_bravodex_video = 2131690342;
			
			public const int url_measuring_modes_with_bravodex_device = 2131690343;
			
			public const int url_bravodex = 2131690344;
			
			public const int url_BravodexPRO = 2131690332;
			
			public const int url_mode_angle_lines = 2131690345;
			
			public const int url_mode_angle_surfaces = 2131690346;
			
			public const int url_mode_arc = 2131690347;
			
			public const int url_mode_area2d = 2131690348;
			
			public const int url_mode_box3d = 2131690349;
			
			public const int url_mode_circle = 2131690350;
			
			public const int url_mode_gradient = 2131690351;
			
			public const int url_mode_height = 2131690352;
			
			public const int url_mode_hlevel = 2131690353;
			
			public const int url_mode_hlevel_dist = 2131690354;
			
			public const int url_mode_irrcurve = 2131690355;
			
			public const int url_mode_irrshape = 2131690356;
			
			public const int url_mode_object = 2131690357;
			
			public const int url_mode_piprun = 2131690358;
			
			public const int url_mode_points3D = 2131690359;
			
			public const int url_mode_polygon = 2131690360;
			
			public const int url_mode_riserun = 2131690361;
			
			public const int url_mode_space = 2131690362;
			
			public const int url_mode_traj3D = 2131690363;
			
			public const int url_mode_vlevel = 2131690364;
			
			public const int url_mode_vlevel_dist = 2131690365;
			
			public const int url_mode_wall_thickness = 2131690366;
			
			public const int url_playstore = 2131690367;
			
			public const int url_privacy = 2131690368;
			
			public const int url_support_email = 2131690369;
			
			public const int url_toolshelp = 2131690370;
			
			public const int url_tut_anglelines = 2131690371;
			
			public const int url_tut_anglesurfaces = 2131690372;
			
			public const int url_tut_arc = 2131690373;
			
			public const int url_tut_area2d = 2131690374;
			
			public const int url_tut_box = 2131690375;
			
			public const int url_tut_circle = 2131690376;
			
			public const int url_tut_digitallevel = 2131690377;
			
			public const int url_tut_graddist = 2131690378;
			
			public const int url_tut_gradient = 2131690379;
			
			public const int url_tut_height = 2131690380;
			
			public const int url_tut_hlevel = 2131690381;
			
			public const int url_tut_hleveldist = 2131690382;
			
			public const int url_tut_irrcurve = 2131690383;
			
			public const int url_tut_irrshape = 2131690384;
			
			public const int url_tut_layout = 2131690385;
			
			public const int url_tut_object = 2131690386;
			
			public const int url_tut_piperun = 2131690387;
			
			public const int url_tut_points3d = 2131690388;
			
			public const int url_tut_polygon = 2131690389;
			
			public const int url_tut_riserun = 2131690390;
			
			public const int url_tut_space = 2131690391;
			
			public const int url_tut_thickness = 2131690392;
			
			public const int url_tut_traj3d = 2131690393;
			
			public const int url_tut_vlevel = 2131690394;
			
			public const int url_twitter = 2131690395;
			
			public const int url_twitter_follow = 2131690396;
			
			public const int url_whatsnew = 2131690397;
			
			public const int ViewReport = 2131690044;
			
			public const int VolumeCheck = 2131690045;
			
			public const int WarnAverage = 2131690046;
			
			public const int WarnBodyYaw = 2131690047;
			
			public const int WarnCrashImpact1 = 2131690048;
			
			public const int WarnCrashImpact2 = 2131690049;
			
			public const int WarnDitherH = 2131690050;
			
			public const int WarnDitherV = 2131690051;
			
			public const int WarnIncAccuracy = 2131690052;
			
			public const int WarningBannerTip = 2131690090;
			
			public const int WarningLevel = 2131690091;
			
			public const int WarningLevel1 = 2131690092;
			
			public const int WarningLevel2 = 2131690093;
			
			public const int WarningLevel3 = 2131690094;
			
			public const int WarningSummary1 = 2131690095;
			
			public const int WarningSummary2 = 2131690096;
			
			public const int WarningSummary3 = 2131690097;
			
			public const int WarnLargeError = 2131690053;
			
			public const int WarnMsgAverage = 2131690054;
			
			public const int WarnMsgBodyYaw = 2131690055;
			
			public const int WarnMsgCrashImpact1 = 2131690056;
			
			public const int WarnMsgCrashImpact2 = 2131690057;
			
			public const int WarnMsgDitherH = 2131690058;
			
			public const int WarnMsgDitherV = 2131690059;
			
			public const int WarnMsgIncAccuracy = 2131690060;
			
			public const int WarnMsgLargeError = 2131690061;
			
			public const int WarnMsgPitchRoll = 2131690062;
			
			public const int WarnMsgReqSupport = 2131690063;
			
			public const int WarnMsgRotate1 = 2131690064;
			
			public const int WarnMsgRotate2 = 2131690065;
			
			public const int WarnMsgShapeCrossover = 2131690066;
			
			public const int WarnMsgSmallError = 2131690067;
			
			public const int WarnMsgSpeed1 = 2131690068;
			
			public const int WarnMsgSpeed2 = 2131690069;
			
			public const int WarnMsgSquareUp = 2131690070;
			
			public const int WarnMsgTime1 = 2131690071;
			
			public const int WarnMsgTime2 = 2131690072;
			
			public const int WarnMsgUnexpMov = 2131690073;
			
			public const int WarnMsgUnexpRot = 2131690074;
			
			public const int WarnMsgVLE = 2131690075;
			
			public const int WarnPitchRoll = 2131690076;
			
			public const int WarnReqSupport = 2131690077;
			
			public const int WarnRotate1 = 2131690078;
			
			public const int WarnRotate2 = 2131690079;
			
			public const int WarnShapeCrossover = 2131690080;
			
			public const int WarnSmallError = 2131690081;
			
			public const int WarnSpeed1 = 2131690082;
			
			public const int WarnSpeed2 = 2131690083;
			
			public const int WarnSquareUp = 2131690084;
			
			public const int WarnTime1 = 2131690085;
			
			public const int WarnTime2 = 2131690086;
			
			public const int WarnUnexpMov = 2131690087;
			
			public const int WarnUnexpRot = 2131690088;
			
			public const int WarnVLE = 2131690089;
			
			public const int warn_left = 2131690398;
			
			public const int warn_right = 2131690399;
			
			public const int weak = 2131690400;
			
			public const int Welcome_HowWorks = 2131690098;
			
			public const int Welcome_HowWorksText = 2131690099;
			
			public const int Welcome_LetsGo = 2131690100;
			
			public const int Welcome_Sound = 2131690101;
			
			public const int Welcome_ToBravodex = 2131690102;
			
			public const int Welcome_Welcome = 2131690103;
			
			public const int whatsnew1 = 2131690401;
			
			public const int whatsnew2 = 2131690402;
			
			public const int Width = 2131690104;
			
			public const int Yes = 2131690105;
			
			public const int your_skill_level = 2131690403;
		}
	}
}

#pragma warning restore 1591
