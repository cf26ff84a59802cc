/*
 * Declares the AutoMapper type maps that convert between persistence entities and the DTOs and
 * view models used by the business layer. Most maps rely on AutoMapper's same-name member
 * matching, and ReverseMap registers the opposite direction as well. ForMember is used only where
 * names differ or where a whole source value feeds one member. Some DTOs are mapped from several
 * entities: for example, one registration DTO fills both a User and a Kitchen, Rider or Customer.
 */
using AutoMapper;
using Solvono.DataObject.DTOs.Auth;
using Solvono.DataObject.DTOs.Category;
using Solvono.DataObject.DTOs.Customer;
using Solvono.DataObject.DTOs.Kitchen;
using Solvono.DataObject.DTOs.Notifcation;
using Solvono.DataObject.DTOs.Order;
using Solvono.DataObject.DTOs.Tax;
using Solvono.DataObject.DTOs.Food;
using Solvono.DataObject.DTOs.PaymentMethod;
using Solvono.DataObject.DTOs.Promotions;
using Solvono.DataObject.DTOs.Review;
using Solvono.DataObject.DTOs.SuperAdmin.Banner;
using Solvono.DataObject.DTOs.SuperAdmin.Faq;
using Solvono.DataObject.DTOs.SuperAdmin.Promotion;
using Solvono.DataObject.DTOs.SuperAdmin.Billing;
using Solvono.DataObject.DTOs.SuperAdmin.SubAdmin;
using Solvono.DataObject.Entities;
using Role = Solvono.DataObject.Entities.Role;
using Newtonsoft.Json;

namespace Solvono.Business.Configuration;

public class AutoMapperProfile : Profile
{
    /// <summary>
    /// All maps are registered in the constructor, where AutoMapper reads them when the profile is
    /// loaded. A new conversion needs a CreateMap call here, or mapping that pair fails at runtime.
    /// </summary>
    public AutoMapperProfile()
    {
        CreateMap<User, KitchenRegistrationDto>().ReverseMap();
        CreateMap<User, CustomerRegistrationDto>().ReverseMap();
        CreateMap<User, RiderRegistrationDto>().ReverseMap();
        CreateMap<AdminNotification, AdminNotificationDto>().ReverseMap();
        CreateMap<Tax, AddTaxDto>().ReverseMap();
        CreateMap<PhoneVerfication, PhoneDetailDto>().ReverseMap();
        CreateMap<Category, AddCategoryDto>().ReverseMap();
        CreateMap<Category, CategoriesViewModel>().ReverseMap();
        // KitchenRegistrationDto is also mapped from User above, so one registration payload can
        // populate both the user account and the kitchen record.
        CreateMap<Kitchen, KitchenRegistrationDto>().ReverseMap();
        // No ReverseMap is applied, so this map runs only from entity to detail DTO.
        CreateMap<Kitchen, KitchenDetailDto>();
        CreateMap<DeliveryDistanceCharge, AddDeliveryDistanceChargesDto>().ReverseMap();
        CreateMap<KitchenTiming, KitchenTimingDto>().ReverseMap();
        CreateMap<KitchenTiming, UpdateKitchenTimingsDto>().ReverseMap();
        CreateMap<KitchenImage, KitchenImageDto>().ReverseMap();
        // Renamed members are mapped explicitly: solvonoNumber goes to SolvonoNum and Name goes to
        // KitchenName. ReverseMap inverts these simple member paths, so editing a DTO value maps
        // back to the same entity fields.
        CreateMap<KitchenColumn, KitchenColumnDto>().ForMember(dest => dest.SolvonoNum, opt => opt.MapFrom(src => src.solvonoNumber)).ForMember(dest => dest.KitchenName, opt => opt.MapFrom(src => src.Name)).ReverseMap();
        CreateMap<KitchenColumn, GetKitchenColumnDto>().ForMember(dest => dest.SolvonoNum, opt => opt.MapFrom(src => src.solvonoNumber)).ForMember(dest => dest.KitchenName, opt => opt.MapFrom(src => src.Name)).ReverseMap();
        CreateMap<FoodItem, FoodDto>().ReverseMap();
        // The DTO's option list goes into the entity's FoodItemSectionOptions. Each element is
        // converted by the option map that matches its element type, and the map runs only from
        // DTO to entity.
        CreateMap<FoodItemSectionDto, FoodItemSection>().ForMember(dest => dest.FoodItemSectionOptions, opt => opt.MapFrom(src => src.FoodItemSectionOptionDtos));
        CreateMap<UpdateFoodItemSectionDto, FoodItemSection>().ForMember(dest => dest.FoodItemSectionOptions, opt => opt.MapFrom(src => src.FoodItemSectionOptionDtos));
        // This map is one-way, from entity to view model.
        CreateMap<FoodItemSection, FoodItemSectionViewModel>();
        CreateMap<FoodItemSectionOption, FoodItemSectionOptionDto>().ReverseMap();
        CreateMap<FoodItemSectionOption, AddFoodSectionOptionsDto>().ReverseMap();
        CreateMap<FoodItemSectionOption, FoodItemSectionOptionViewModel>().ReverseMap();
        CreateMap<FoodSizeVariantDto, SizeVariant>().ReverseMap();
        CreateMap<UpdateFoodSizeVariantDto, SizeVariant>().ReverseMap();
        CreateMap<FoodSizeVariantViewModel, SizeVariant>().ReverseMap();
        // Rider and RiderVehicle both read from RiderRegistrationDto, so a single rider signup can
        // produce both records.
        CreateMap<Rider, RiderRegistrationDto>().ReverseMap();
        CreateMap<RiderVehicle, RiderRegistrationDto>().ReverseMap();
        // The rider and customer column DTOs use a lowercase solvonoNum, so the renamed member is
        // wired explicitly here too.
        CreateMap<RiderColumn, RiderColumnDto>().ForMember(dest => dest.solvonoNum, opt => opt.MapFrom(src => src.solvonoNumber)).ReverseMap();
        CreateMap<RiderColumn, GetRiderColumnDto>().ForMember(dest => dest.solvonoNum, opt => opt.MapFrom(src => src.solvonoNumber)).ReverseMap();
        CreateMap<Customer, CustomerRegistrationDto>().ReverseMap();
        CreateMap<CustomerAddress, AddressDto>().ReverseMap();
        CreateMap<CustomerAddress, UpdateAddressDto>().ReverseMap();
        CreateMap<CustomerColumn, CustomerColumnDto>().ForMember(dest => dest.solvonoNum, opt => opt.MapFrom(src => src.solvonoNumber)).ReverseMap();
        CreateMap<CustomerColumn, GetCustomerColumnDto>().ForMember(dest => dest.solvonoNum, opt => opt.MapFrom(src => src.solvonoNumber)).ReverseMap();
        CreateMap<Deal, AddDealDto>().ReverseMap();
        CreateMap<DealResponseViewModel, AddDealDto>().ReverseMap();
        CreateMap<Banner, AddBannerDto>().ReverseMap();
        CreateMap<GetBannerDto, Banner>().ReverseMap();
        CreateMap<Promotion, PromotionDto>().ReverseMap();
        CreateMap<Promotion, AddAppPromotionDto>().ReverseMap();
        CreateMap<Promotion, UpdateAppPromotionDto>().ReverseMap();
        CreateMap<FAQ, FAQDto>().ReverseMap();
        // The fully qualified names pick the Refund entity and the refund DTOs from the Faq
        // namespace.
        CreateMap<DataObject.Entities.Refund, Solvono.DataObject.DTOs.SuperAdmin.Faq.RefundDto>().ReverseMap();
        CreateMap<DataObject.Entities.Refund, Solvono.DataObject.DTOs.SuperAdmin.Faq.GetRefundDto>().ReverseMap();
        CreateMap<BillingPlan, BillingPlanDto>().ReverseMap();
        CreateMap<BillingPlan, UpdateBillingPlanDto>().ReverseMap();
        CreateMap<Order, CreateOrder>().ReverseMap();
        CreateMap<PaymentMethod, PaymentMethodDto>().ReverseMap();
        CreateMap<PaymentMethod, OrderPaymentMethodDto>().ReverseMap();
        CreateMap<CustomerOrderReview, CustomerOrderReviewDto>().ReverseMap();
        CreateMap<CustomerRiderReview, CustomerRiderReviewDto>().ReverseMap();
        CreateMap<RiderCustomerReview, RiderCustomerReviewDto>().ReverseMap();
        // A bare string becomes a Role whose Name is that string. For example, "Admin" yields a
        // Role with Name "Admin", which lets lists of role names map to Role entities.
        CreateMap<string, Role>()
            .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src));
        CreateMap<Role, RoleDDL>().ReverseMap();
        CreateMap<Module, ModuleDDL>().ReverseMap();
        // The whole sequence becomes Permissions. For example, three ModulePermissionDto items
        // produce one RolePermissionDto holding those three.
        CreateMap<IEnumerable<ModulePermissionDto>, RolePermissionDto>()
            .ForMember(dest => dest.Permissions, opt => opt.MapFrom(src => src));
        // Underscored entity flags map to the DTO's names. For example, Is_View true gives IsView
        // true, and ReverseMap carries each flag back.
        CreateMap<RoleModulePermission, ModulePermissionDto>()
            .ForMember(dest => dest.IsView, opt => opt.MapFrom(src => src.Is_View)).ForMember(dest => dest.IsDelete, opt => opt.MapFrom(src => src.Is_Delete))
            .ForMember(dest => dest.IsBlock_UnBlock, opt => opt.MapFrom(src => src.Is_Block_UnBlock)).ForMember(dest => dest.IsAccept_Reject, opt => opt.MapFrom(src => src.Is_Accept_Reject))
            .ForMember(dest => dest.IsActive_InActive, opt => opt.MapFrom(src => src.Is_Active_InActive)).ForMember(dest => dest.IsCreate_Update, opt => opt.MapFrom(src => src.Is_Create_Update))
            .ReverseMap();
    }
}
